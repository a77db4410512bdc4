/*
 * One language's text of an item, stored as element content, with attributes for the language, an
 * optional image, and proofread and voice flags; the serializer always writes both booleans,
 * including false.
 */
using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    [XmlTypeAttribute("text")]
    public class TextXmlProxy
    {
        [XmlAttributeAttribute("language")]
        public string Language { get; set; }

        [XmlTextAttribute]
        public string Text { get; set; }

        [XmlAttributeAttribute("image")]
        public string Image { get; set; }

        [XmlAttributeAttribute("proofread")]
        public bool Proofread { get; set; }

        [XmlAttributeAttribute("voice")]
        public bool Voice { get; set; }
    }
}
