/*
 * Adapts ILog calls to an MSBuild TaskLoggingHelper so validation results appear in the build
 * output. Errors and warnings keep the file and span positions, while plain messages keep only
 * their text.
 */
using System;
using Microsoft.Build.Utilities;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    internal class MsBuildLog : ILog
    {
        private readonly TaskLoggingHelper taskLoggingHelper;

        public MsBuildLog(TaskLoggingHelper taskLoggingHelper)
        {
            if (taskLoggingHelper == null)
            {
                throw new ArgumentNullException("taskLoggingHelper");
            }
            this.taskLoggingHelper = taskLoggingHelper;
        }

        public void LogError(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
        {
            // The three empty strings fill the subcategory, error code and help keyword slots,
            // leaving them unset.
            taskLoggingHelper.LogError("", "", "", file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message);
        }

        public void LogWarning(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
        {
            taskLoggingHelper.LogWarning("", "", "", file, lineNumber, columnNumber, endLineNumber, endColumnNumber, message);
        }

        public void LogMessage(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
        {
            // The text goes in as the argument to "{0}", so braces in a message are not read as
            // format placeholders; the location arguments are ignored.
            taskLoggingHelper.LogMessage("{0}", message);
        }
    }
}
