using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    /// <summary>
    /// Lets the serializer accept both subclasses inside a List of DataNode.
    /// </summary>
    [XmlInclude(typeof(GroupXmlProxy))]
    [XmlInclude(typeof(ItemXmlProxy))]
    public class DataNode
    {
    }
}
