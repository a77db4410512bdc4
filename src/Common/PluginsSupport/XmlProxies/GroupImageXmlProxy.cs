/*
 * Links a group to an image identifier for one language, written as an image element with two
 * attributes.
 */
using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    [XmlTypeAttribute("image")]
    public class GroupImageXmlProxy
    {
        [XmlAttributeAttribute("language")]
        public string Language { get; set; }

        [XmlAttributeAttribute("image_id")]
        public string Image { get; set; }
    }
}
