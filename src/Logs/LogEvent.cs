namespace Logs
{
    /// <summary>
    /// One message sent through Logger.OnLogEvent.
    /// </summary>
    public struct LogEvent
    {
        public LogLevel logLevel;
        public string message;
        public string stackTrace;
    }
}
