using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    /// <summary>
    /// Name is the element text; both export flags are attributes and read false when absent.
    /// </summary>
    [XmlTypeAttribute("AuxField")]
    public class AuxFieldXmlProxy
    {
        [XmlTextAttribute]
        public string Name { get; set; }

        [XmlAttributeAttribute]
        public bool IsForXmlExport { get; set; }

        [XmlAttributeAttribute]
        public bool IsForXlsExport { get; set; }
    }
}
