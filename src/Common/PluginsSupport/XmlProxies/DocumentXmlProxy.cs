/*
 * Root object of the XML document: a name, language lists, auxiliary field definitions, optional
 * opaque plugin data and a list of top-level groups that Root expects to hold exactly one entry.
 * It also hands out item ids that are not yet in use, building a sorted set of existing ids by
 * walking the group tree on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Common.PluginsSupport.XmlProxies
{
    [XmlRootAttribute("SRE2_Document")]
    public class DocumentXmlProxy
    {
        /// <summary>
        /// Existing item ids as both key and value; null until CreateIdsList runs.
        /// </summary>
        private SortedList<int, int> ids;

        /// <summary>
        /// Scan position for GetFreeId; it only moves upward until CreateIdsList resets it.
        /// </summary>
        private int lastPos;

        public DocumentXmlProxy() {
            Languages = new List<string>();
            AuxFields = new List<AuxFieldXmlProxy>();
            Data = new List<GroupXmlProxy>();
        }

        [XmlAttributeAttribute]
        public string Name { get; set; }

        [XmlIgnore]
        public object PluginData { get; set; }

        [XmlElement("PluginData")]
        public string PluginDataString {
            // Binary-serializes PluginData and stores it as Base64 text; a null PluginData gives
            // null, so the serializer writes no PluginData element.
            get {
                if (PluginData == null)
                    return null;
                var ms = new MemoryStream();
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(ms, PluginData);
                string str = Convert.ToBase64String(ms.ToArray());
                ms.Close();
                return str;
            }
            // Any exception while decoding or deserializing, including a null or bad Base64 value,
            // leaves PluginData null instead of failing the whole document load.
            set {
                MemoryStream ms = null;
                try {
                    ms = new MemoryStream(Convert.FromBase64String(value));
                    var binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new PluginDataBinder();
                    PluginData = binaryFormatter.Deserialize(ms);
                    ms.Close();
                } catch {
                    if (ms != null)
                        ms.Close();
                    PluginData = null;
                }
            }
        }

        [XmlArrayItemAttribute("Language")]
        public List<string> Languages { get; set; }

        /// <summary>
        /// Unlike the other lists, the constructor does not create this one, so it stays null
        /// unless set or read from XML.
        /// </summary>
        [XmlArrayItemAttribute("ModifiedLanguage")]
        public List<string> ModifiedLanguages { get; set; }

        public List<AuxFieldXmlProxy> AuxFields { get; set; }

        public List<GroupXmlProxy> Data { get; set; }

        [XmlIgnore]
        public GroupXmlProxy Root {
            get {
                // Throws unless Data holds exactly one group, so both CreateIdsList and GetFreeId
                // fail on an empty or multi-root document.
                if (Data.Count != 1) {
                    throw new Exception("Where is must be one root element in document");
                }
                return Data[0];
            }
        }

        /// <summary>
        /// Walks up from lastPos past ids already taken. With ids {0,1,3}, the count is 3, so 0 and
        /// 1 are skipped and 2 is returned. With {0,1,2}, the walk reaches 3 and stops at the count
        /// bound; 3 cannot be taken, since count+1 distinct values would be needed. When addToList
        /// is false, the id is not reserved, and repeated calls return the same number.
        /// </summary>
        public int GetFreeId(bool addToList) {
            if (ids == null)
                CreateIdsList();
            while (lastPos < ids.Count && ids.ContainsKey(lastPos))
                lastPos++;
            if (addToList)
                ids.Add(lastPos, lastPos);
            return lastPos;
        }

        public void CreateIdsList() {
            ids = new SortedList<int, int>();
            FillIdsList(Root);
            lastPos = 0;
        }

        /// <summary>
        /// Recursive walk over groups; a repeated item Id makes SortedList.Add throw.
        /// </summary>
        private void FillIdsList(GroupXmlProxy groupXmlProxy) {
            foreach (DataNode node in groupXmlProxy.Data) {
                if (node is ItemXmlProxy) {
                    int id = ((ItemXmlProxy)node).Id;
                    ids.Add(id, id);
                } else
                    FillIdsList((GroupXmlProxy)node);
            }
        }
    }
}
