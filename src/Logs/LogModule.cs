/*
 * Formats one module's message, drops it when the config is off or lacks the level, writes it to
 * the Unity console and then hands it to Logger's subscribers.
 */
using System;
using Logs;
using UnityEngine;

/// <summary>
/// Logs the messages of one module, as its config allows.
/// </summary>
public class LogModule<TConfig> where TConfig : LogModuleConfig<TConfig>, new()
{
    public static void e(string format, params object[] args)
    {
        Write(LogLevel.Error, format, args);
    }

    public static void i(string format, params object[] args)
    {
        Write(LogLevel.Info, format, args);
    }

    static void Write(LogLevel level, string format, object[] args)
    {
        var config = LogModuleConfig<TConfig>.Instance;
        // Levels are flags; the config's default of all bits set lets every level through.
        if (!config.Enabled || (config.LogLevels & level) == 0)
        {
            return;
        }

        // With no args the format is used as is, so braces in it need no escaping.
        var logEvent = new LogEvent
        {
            logLevel = level,
            message = args == null || args.Length == 0 ? format : string.Format(format, args),
            stackTrace = (Logs.Logger.VerboseStackTraces & level) != 0 ? Environment.StackTrace : string.Empty
        };

        var text = string.Format("[{0}] {1}", config.Name, logEvent.message);
        // Only Error goes to LogError; Info goes to Log.
        if (level == LogLevel.Error)
        {
            Debug.LogError(text);
        }
        else
        {
            Debug.Log(text);
        }
        Logs.Logger.Raise(ref logEvent);
    }
}

/// <summary>
/// The Global module.
/// </summary>
public class LogModule : LogModule<LogModuleConfigs.Global>
{
}
