namespace CommonUtilsCore;

/// <summary>
/// Keeps the log entries of a program run as LogItem records and, when LogFile is set,
/// appends each entry to that file as it is logged.
/// </summary>
public class Logger
{
    public enum LogLevel
    {
        ALL,
        Trace,
        Debug,
        Full,
        Info,
        Minimal,
        Warning,
        Error,
        ERROR,
        Critical
    }

    private readonly List<LogItem> logItems = new();

    private int bookmark;

    public string LogFile { get; set; }

    public void Log(string text, LogLevel level, string caller = "")
    {
        Log(null, "", text, level, caller);
    }

    public void Log(string source, string text, LogLevel level, string caller = "")
    {
        Log(null, source, text, level, caller);
    }

    public void Log(Exception exception, string text, LogLevel level = LogLevel.Error, string location = "")
    {
        Log(exception, "", text, level, location);
    }

    public void Log(Exception exception, string source, string text, LogLevel level, string caller = "")
    {
        var item = new LogItem
        {
            LogId = logItems.Count + 1,
            LogTime = DateTime.Now,
            LogText = text,
            Level = level,
            Source = source,
            Caller = caller,
            ExceptionError = exception
        };
        lock (logItems)
        {
            logItems.Add(item);
            if (!string.IsNullOrEmpty(LogFile))
                File.AppendAllText(LogFile, Format(item) + Environment.NewLine);
        }
    }

    /// <summary>
    /// Marks the current end of the log, so GetLogFromBookmark returns only what comes after.
    /// </summary>
    public void SetBookmark()
    {
        bookmark = logItems.Count;
    }

    public string GetLogFromBookmark()
    {
        return string.Join(Environment.NewLine, logItems.Skip(bookmark).Select(Format));
    }

    public string GetLog()
    {
        return string.Join(Environment.NewLine, logItems.Select(Format));
    }

    private static string Format(LogItem item)
    {
        return item.LogTime.ToString("yyyy-MM-dd HH:mm:ss") + " " + item.Level + " " + item.Caller +
               (string.IsNullOrEmpty(item.Source) ? "" : " [" + item.Source + "]") + " : " + item.LogText +
               (item.ExceptionError == null ? "" : Environment.NewLine + item.ExceptionError);
    }
}
