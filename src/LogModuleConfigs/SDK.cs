/*
 * Configuration type for the Log class of the SDK namespace; its settings come from the generic
 * base.
 */
using UnityEngine;

namespace LogModuleConfigs
{
    public class SDK : LogModuleConfigFromLogSettings<SDK>
    {
    }
}
