/*
 * Error shares DoNotLogDuplicates' value 0, so the two names compare equal.
 */
namespace MisaLio.Client.Trend
{
    public enum LogType
    {
        DoNotLogDuplicates,
        LogAlways,
        Error = DoNotLogDuplicates
    }
}
