using Logs;
using System.Linq;

/// <summary>
/// Custom extended LogModuleConfig, which takes into account settings from LogSettings
/// </summary>
public abstract class LogModuleConfigFromLogSettings<TLogModuleConfig> : LogModuleConfig<TLogModuleConfig>
    where TLogModuleConfig : LogModuleConfigFromLogSettings<TLogModuleConfig>, new()
{
    LogSettings.LogConfig thisLog;
    LogLevel logLevel;

    LogSettings.LogConfig ThisLog
    {
        get
        {
            // Cache current log config
            if (thisLog == null)
            {
                // There are no settings found so no need to search
                if (LogSettings.Settings == null)
                {
                    // Nothing is cached here, so settings loaded later are still picked up on a
                    // later access.
                    return null;
                }

                // The lookup is cached only when a matching config exists; a miss leaves thisLog
                // null, so the search runs again on every access.
                thisLog = LogSettings.Settings.LogConfigs.FirstOrDefault(l => l.Name == Name);
                if (thisLog != null)
                {
                    // We need to convert the whole LogLevel (flag) field from "LogSettings" name space
                    //  to the embedded Logs.LogLevel name space enum
                    logLevel = (LogLevel)((byte)thisLog.LogLevel >> 1);
                }
            }

            return thisLog;
        }
    }

    /// <summary>
    /// Determines whether the whole logging of this module is enabled or not
    /// </summary>
    public override bool Enabled
    {
        get
        {
            // This is the case when there are no LogSetting in the Unity resource
            // Also for LogModules like Global and Shell, we take its base Enabled state
            if (ThisLog == null)
            {
                // Modules without an entry in the settings asset keep their own enabled state.
                return base.Enabled;
            }

            return ThisLog.LogEnabled;
        }
    }

    /// <summary>
    /// Defines which log levels are currently enabled
    /// </summary>
    public override LogLevel LogLevels
    {
        get
        {
            // This is the case when there are no LogSetting in the Unity resource
            // Also for LogModules like Global and Shell, we take its base LogLevels state
            if (ThisLog == null)
            {
                return base.LogLevels;
            }

            return logLevel;
        }
    }
}
