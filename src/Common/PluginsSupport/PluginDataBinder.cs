using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Common.PluginsSupport
{
    /// <summary>
    /// Limits what plugin data read back from a file or from a plugin's XML may hold: plain
    /// values, enums, arrays and generic collections of them, and the types of the plugins
    /// loaded from the Plugins folder beside the program. Any other type stops the read.
    /// </summary>
    public class PluginDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            if (!IsAllowed(type))
            {
                throw new SerializationException("Type \"" + type.FullName + "\" is not allowed in plugin data");
            }
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
            {
                return type.GetGenericArguments().All(IsAllowed);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || (!type.Assembly.IsDynamic && Path.GetDirectoryName(type.Assembly.Location) == Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"));
        }
    }
}
