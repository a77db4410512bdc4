using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    /// <summary>
    /// Field names the aux field this text belongs to and is the key in TextsByAux.
    /// </summary>
    [XmlTypeAttribute("AuxText")]
    public class AuxTextXmlProxy
    {
        [XmlAttributeAttribute("Field")]
        public string Field { get; set; }

        [XmlTextAttribute]
        public string Text { get; set; }
    }
}
