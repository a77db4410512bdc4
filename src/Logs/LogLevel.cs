using System;

namespace Logs
{
    /// <summary>
    /// Levels of a log message. The members fit a byte, as LogSettings stores them.
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        Info = 1,
        Warning = 2,
        Assert = 4,
        Error = 8,
        Exception = 16,
        Critical = 32,
        Fatal = 64
    }
}
