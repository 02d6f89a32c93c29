/*
 * Plain data for one log entry: id, time, text, LogLevel from Logger, source, caller and an
 * exception.
 */
namespace CommonUtilsCore;

using static Logger;

public class LogItem
{
    public int LogId { get; set; }

    public DateTime LogTime { get; set; }

    public string LogText { get; set; }

    public LogLevel Level { get; set; }

    public string Source { get; set; }

    public string Caller { get; set; }

    public Exception ExceptionError { get; set; }
}
