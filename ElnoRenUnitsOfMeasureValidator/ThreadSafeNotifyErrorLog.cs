/*
 * Wraps another log and serializes every call on a lock held on the wrapper instance. Errors first
 * invoke the optional callback and are then forwarded, while warnings and messages are only
 * forwarded.
 */
using System;

namespace ElnoRen.UnitsOfMeasure.Validator
{
	// thread safe class for notifing callback and calling the wrapped logger.
	class ThreadSafeNotifyErrorLog : ILog
	{
		readonly Action onError;
		readonly ILog baseLog;

		public ThreadSafeNotifyErrorLog(ILog baseLog, Action onError)
		{
			if(baseLog == null) throw new ArgumentNullException("baseLog");
			this.baseLog = baseLog;
			this.onError = onError;
		}

		#region ILog implementation

		public void LogError(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
		{
			lock(this)
			{
				// The callback runs inside the lock and before forwarding, so it is never called
				// concurrently with itself or with another log call on this wrapper.
				if(onError != null)
					onError();
				baseLog.LogError(file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message);
			}
		}
		public void LogWarning(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
		{
			lock(this)
			{
				baseLog.LogWarning(file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message);
			}
		}
		public void LogMessage(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
		{
			lock(this)
			{
				baseLog.LogMessage(file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message);
			}
		}
		#endregion
	}
}
