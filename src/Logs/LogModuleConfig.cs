namespace Logs
{
    /// <summary>
    /// Settings of one log module: whether it logs and which levels.
    /// </summary>
    public abstract class LogModuleConfig<T> : Internal.Singleton<T> where T : LogModuleConfig<T>, new()
    {
        LogLevel logLevels = (LogLevel)~0;

        public string Name
        {
            get { return typeof(T).Name; }
        }

        public virtual bool Enabled
        {
            get { return true; }
        }

        public virtual LogLevel LogLevels
        {
            get { return logLevels; }
            set { logLevels = value; }
        }
    }
}
