/*
 * Named tree node whose Data keeps child groups and items in order; DocumentXmlProxy walks this
 * list recursively to gather item ids.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    [XmlTypeAttribute("Group")]
    public class GroupXmlProxy : DataNode
    {
        public GroupXmlProxy() {
            Data = new List<DataNode>();
        }

        [XmlAttributeAttribute]
        public string Name { get; set; }

        public List<DataNode> Data { get; set; }

        /// <summary>
        /// The constructor does not create this list, so it is null unless set or read from XML.
        /// </summary>
        public List<GroupImageXmlProxy> Images { get; set; }
    }
}
