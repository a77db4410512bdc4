namespace Logs
{
    public delegate void LogEventHandler(ref LogEvent logEvent);

    /// <summary>
    /// Every module's messages pass through here to the subscribed sinks.
    /// </summary>
    public static class Logger
    {
        public static event LogEventHandler OnLogEvent;

        /// <summary>
        /// Levels whose messages carry a stack trace.
        /// </summary>
        public static LogLevel VerboseStackTraces = LogLevel.Exception | LogLevel.Error;

        internal static void Raise(ref LogEvent logEvent)
        {
            var handler = OnLogEvent;
            if (handler != null)
            {
                handler(ref logEvent);
            }
        }

        /// <summary>
        /// Global messages: Logger.Log.e(...).
        /// </summary>
        public class Log : LogModule<LogModuleConfigs.Global>
        {
        }
    }
}
