namespace LogModuleConfigs
{
    /// <summary>
    /// Log settings for the ValdeTro SDK module, taken from the shared log settings.
    /// </summary>
    public class ValdeTroSDK : LogModuleConfigFromLogSettings<ValdeTroSDK>
    {

    }
}
