/*
 * Converts objects to and from XML text with DataContractSerializer. Serializing uses the object's
 * runtime type and deserializing uses the requested type T, so both must agree.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace BraraVik
{
    /// <summary>
    /// XML序列化（DataContractSerializer，可处理IList等接口类型的属性）
    /// </summary>
    public static class XMLHelper
    {
        public static string SerializeToString(object o)
        {
            var serializer = new DataContractSerializer(o.GetType());
            using (var writer = new StringWriter())
            {
                // The XmlWriter is disposed before the StringWriter is read, so all of its
                // buffered output has been flushed into it.
                using (var xml = XmlWriter.Create(writer))
                {
                    serializer.WriteObject(xml, o);
                }
                return writer.ToString();
            }
        }

        public static T DeserializeFromString<T>(string str)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(str)))
            {
                return (T)serializer.ReadObject(reader);
            }
        }
    }
}
