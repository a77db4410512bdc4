/*
 * A single entry: an integer Id, a Link value, one text per language and auxiliary texts keyed by
 * field, with dictionary views of both lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    [XmlTypeAttribute("Item")]
    public class ItemXmlProxy : DataNode
    {
        public ItemXmlProxy() {
            Texts = new List<TextXmlProxy>();
            AuxTexts = new List<AuxTextXmlProxy>();
        }

        [XmlAttributeAttribute("Id")]
        public int Id { get; set; }

        [XmlAttributeAttribute("Link")]
        public int Link { get; set; }

        public List<TextXmlProxy> Texts { get; set; }

        public List<AuxTextXmlProxy> AuxTexts { get; set; }

        [XmlIgnore]
        public Dictionary<string, TextXmlProxy> TextsByLangs {
            get {
                return Texts.ToDictionary(text => text.Language);
            }
        }

        [XmlIgnore]
        public Dictionary<string, AuxTextXmlProxy> TextsByAux {
            // Same as TextsByLangs but keyed by Field, with the same rules for repeated or null
            // keys.
            get {
                return AuxTexts.ToDictionary(text => text.Field);
            }
        }
    }
}
