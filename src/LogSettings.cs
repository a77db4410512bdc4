using FullInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Logs;
using UnityEngine;

/// <summary>
/// BaseScriptableObject extended with Log configurations
/// </summary>
public class LogSettings : BaseScriptableObject
{
    static LogSettings logSettings;

    public static LogSettings Settings
    {
        get
        {
            // Resources.Load returns null when no asset named LogSettings exists, so the load is
            // retried on every access until one is found.
            if (logSettings == null)
            {
                logSettings = Resources.Load<LogSettings>("LogSettings");
            }

            return logSettings;
        }
    }

    public class LogConfig
    {
        public LogConfig(string Name, bool LogEnabled, LogLevel LogLevel)
        {
            this.Name = Name;
            this.LogEnabled = LogEnabled;
            this.LogLevel = LogLevel;
        }

        /// <summary>
        /// Name of the Log in Unity resource object
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Determines whether the whole logging of this module is enabled or not
        /// </summary>
        public bool LogEnabled { get; set; }

        /// <summary>
        /// Defines which log levels are currently enabled
        /// </summary>
        [FullInspector.InspectorShowIf("LogEnabled")]
        public LogLevel LogLevel { get; private set; }
    }

    public HashSet<LogConfig> LogConfigs { get; private set; }

    [FullInspector.InspectorButton]
    private void EnableLogConfigs()
    {
        LogConfigs.ForEach(l => l.LogEnabled = true);
    }

    [FullInspector.InspectorButton]
    private void DisableLogConfigs()
    {
        LogConfigs.ForEach(l => l.LogEnabled = false);
    }

    [FullInspector.InspectorButton]
    private void UpdateLogConfigs()
    {
        List<Type> LogModulesSettings = new List<Type>();
        var assembles = AppDomain.CurrentDomain.GetAssemblies();

        // We iterate over all assemblies and take classes which are generated from 
        //  custom LogModuleConfigFromLogSettings class
        foreach (var ass in assembles)
        {
            // Only direct subclasses match; a type that derives from a subclass of
            // LogModuleConfigFromLogSettings is not collected.
            var classes = ass.GetTypes().Where(t =>
                t.BaseType != null &&
                t.BaseType.IsGenericType &&
                t.BaseType.GetGenericTypeDefinition() == typeof(LogModuleConfigFromLogSettings<>)).ToList();

            LogModulesSettings.AddRange(classes);
        }

        foreach (var module in LogModulesSettings)
        {
            // LogSettings.LogModuleConfigFromLogSettings<ModuleName>.Instance is of type LogModuleConfig<ModuleName>
            // We get this instance here with reflection
            var method_get_Instance = module.BaseType.BaseType.BaseType.GetMethod("get_Instance");
            if(method_get_Instance == null)
            {
                continue;
            }

            object instance;
            try
            {
                instance = method_get_Instance.Invoke(null, null);
            }
            catch(Exception ex)
            {
                LogModule.e("Can't invoke method 'get_Instance' of type = {0} in LogSettings because Exception = {1}. Skip...", module, ex.ToString());
                continue;
            }
            
            // instance above is a generic LogModuleConfig type
            // Get properties from this instance
            // * LogModuleConfig.Name
            // * LogModuleConfig.Enabled
            // * LogModuleConfig.LogLevels
            string Name = (string)module.BaseType.GetMethod("get_Name").Invoke(instance, null);

            // Ignore if we already have this LogConfig in the location
            if (LogConfigs.Any(l => l.Name == Name))
            {
                continue;
            }

            bool Enabled = (bool)module.BaseType.BaseType.GetMethod("get_Enabled").Invoke(instance, null);
            // Stored shifted left by one bit, as the reader in LogModuleConfigFromLogSettings
            // shifts the stored value right by one.
            LogLevel LogLevels = (LogLevel)((int)module.BaseType.BaseType.GetMethod("get_LogLevels").Invoke(instance, null) << 1);

            LogConfig logConfig = new LogConfig(Name, Enabled, LogLevels);
            LogConfigs.Add(logConfig);
        }
    }
}
