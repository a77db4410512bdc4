namespace LogModuleConfigs
{
    /// <summary>
    /// Log configuration of global messages.
    /// </summary>
    public class Global : Logs.LogModuleConfig<Global>
    {
    }
}
