/*
 * Extension methods that let callers log errors, warnings and messages against a source region,
 * instead of passing the file name, lines and columns one by one. Each level has three forms: a
 * region with a fixed message, a region with a format string filled by string.Format, and a form
 * with no location.
 */
using ICSharpCode.NRefactory.TypeSystem;


namespace ElnoRen.UnitsOfMeasure.Validator
{
  internal static class LogHelper
  {
    public static void LogError(this ILog log, DomRegion region, string message)
    {
      log.LogError(region.FileName, region.BeginLine, region.BeginColumn, region.EndLine, region.EndColumn, message);
    }
    public static void LogError(this ILog log, DomRegion region, string message, params object[] args)
    {
      // The message is a composite format string. For example "{0} vs {1}" with args m and s
      // becomes "m vs s". Braces meant literally must be doubled, or string.Format throws
      // FormatException.
      log.LogError(region.FileName, region.BeginLine, region.BeginColumn, region.EndLine, region.EndColumn, string.Format(message, args));
    }

    public static void LogError(this ILog log, string message)
    {
      // A null file name and zero positions mark a message that has no source location. The other
      // two levels use the same convention.
      log.LogError(null, 0, 0, 0, 0, message);
    }

    public static void LogWarning(this ILog log, DomRegion region, string message)
    {
      log.LogWarning(region.FileName, region.BeginLine, region.BeginColumn, region.EndLine, region.EndColumn, message);
    }
    public static void LogWarning(this ILog log, DomRegion region, string message, params object[] args)
    {
      log.LogWarning(region.FileName, region.BeginLine, region.BeginColumn, region.EndLine, region.EndColumn, string.Format(message, args));
    }

    public static void LogWarning(this ILog log, string message)
    {
      log.LogWarning(null, 0, 0, 0, 0, message);
    }

    public static void LogMessage(this ILog log, DomRegion region, string message)
    {
      log.LogMessage(region.FileName, region.BeginLine, region.BeginColumn, region.EndLine, region.EndColumn, message);
    }

    public static void LogMessage(this ILog log, DomRegion region, string message, params object[] args)
    {
      log.LogMessage(region.FileName, region.BeginLine, region.BeginColumn, region.EndLine, region.EndColumn, string.Format(message, args));
    }

    public static void LogMessage(this ILog log, string message)
    {
      log.LogMessage(null, 0, 0, 0, 0, message);
    }
  }
}
