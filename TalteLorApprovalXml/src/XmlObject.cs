/*
 * Gives every model type its XML round trip. ToXML serializes the instance by its runtime type to
 * a string, and ParseXML deserializes a string into a requested type for typed wrappers to cast.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace TalteLor.Approval.Xml
{
    public abstract class XmlObject
    {
        public string ToXML()
        {
            var xml = "";

            using (var memoryStream = new System.IO.MemoryStream())
            {
                var ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the xsi and xsd
                // declarations off the root.
                ns.Add("", "");

                var serializer = new XmlSerializer(this.GetType());
                serializer.Serialize(memoryStream, this, ns);

                // Rewind first, or ReadToEnd would start at the end and return an empty string.
                memoryStream.Position = 0;

                using (var reader = new System.IO.StreamReader(memoryStream))
                {
                    xml = reader.ReadToEnd();
                }
            }

            return xml;
        }

        internal static object ParseXML(string xml, Type objectType)
        {
            object result = null;

            var serializer = new XmlSerializer(objectType, "");

            using (var reader = new System.IO.StringReader(xml))
            using (var xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                result = serializer.Deserialize(xmlReader);
            }

            return result;
        }
    }
}
