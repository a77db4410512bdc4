/*
 * Converts between a DocumentXmlProxy tree and an XML string using one XmlSerializer, which the
 * static constructor builds once and both methods share. The overrides list which element name
 * stands for which proxy type in the polymorphic and list members, so items and groups can be
 * mixed in one list and read back as the right types.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using Common.PluginsSupport.XmlProxies;

namespace Common.PluginsSupport
{
    public class XmlHelper
    {
        private static XmlSerializerNamespaces emptyNamespace;
        private static XmlSerializer serializer;

        /// <summary>
        /// XmlElementAttribute on a list member writes each entry directly under the parent with no
        /// wrapper element, so group children appear as sibling Item and Group elements, and item
        /// texts as Text and AuxText elements.
        /// </summary>
        static XmlHelper()
        {
            emptyNamespace = new XmlSerializerNamespaces();
            XmlAttributes dataAttrs = new XmlAttributes();
            dataAttrs.XmlElements.Add(new XmlElementAttribute("Item", typeof(ItemXmlProxy)));
            dataAttrs.XmlElements.Add(new XmlElementAttribute("Group", typeof(GroupXmlProxy)));
            XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();
            attrOverrides.Add(typeof(GroupXmlProxy), "Data", dataAttrs);
            XmlAttributes textsAttrs = new XmlAttributes();
            textsAttrs.XmlElements.Add(new XmlElementAttribute("Text", typeof(TextXmlProxy)));
            attrOverrides.Add(typeof(ItemXmlProxy), "Texts", textsAttrs);
            XmlAttributes auxTextsAttrs = new XmlAttributes();
            auxTextsAttrs.XmlElements.Add(new XmlElementAttribute("AuxText", typeof(AuxTextXmlProxy)));
            attrOverrides.Add(typeof(ItemXmlProxy), "AuxTexts", auxTextsAttrs);
            serializer = new XmlSerializer(typeof(DocumentXmlProxy), attrOverrides);
            // An empty prefix mapped to an empty namespace stops the serializer from adding the
            // xsi and xsd namespace declarations to the root element.
            emptyNamespace.Add(string.Empty, string.Empty);
        }

        public static string DocumentXmlProxyToXml(DocumentXmlProxy document)
        {
            MemoryStream ms = new MemoryStream();
            serializer.Serialize(ms, document, emptyNamespace);
            ms.Seek(0, SeekOrigin.Begin);
            // The serializer writes UTF-8 with an XML declaration by default; StreamReader detects
            // the encoding from the bytes when it reads the string back.
            StreamReader sr = new StreamReader(ms);
            string str = sr.ReadToEnd();
            sr.Close();
            return str;
        }

        public static DocumentXmlProxy XmlToDocumentXmlProxy(string xml)
        {
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            // WriteLine adds a trailing newline after the root element, which the XML reader
            // accepts as whitespace.
            sw.WriteLine(xml);
            sw.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            // DTDs are skipped and the resolver is null, so the reader does not load any external
            // resource the input names.
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            DocumentXmlProxy result;
            using (XmlReader reader = XmlReader.Create(ms, settings))
                result = (DocumentXmlProxy)serializer.Deserialize(reader);
            // Closing the writer also closes the memory stream, so this must come after
            // deserialization has read it.
            sw.Close();
            return result;
        }
    }
}
