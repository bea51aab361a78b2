/*
 * Sink for diagnostics at three severities, each tied to a file and a source span given by start
 * and end line and column.
 */
namespace ElnoRen.UnitsOfMeasure.Validator
{
    public interface ILog
    {
        void LogError(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message);

        void LogWarning(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message);

        void LogMessage(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message);
    }
}
