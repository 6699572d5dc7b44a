/*
 * Converts objects to and from XML strings with XmlSerializer, building a new serializer for each
 * call.
 */
using System.Xml.Serialization;
using System.IO;

namespace WebSave.Core.Service.Utility.Serialize
{
    /// <summary>
    /// XML转换
    /// </summary>
    public static class XML
    {
        /// <summary>
        /// 反序列化
        /// </summary>
        public static T DeserializeXML<T>(string xmlObj)
        {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            using (StringReader strReader = new StringReader(xmlObj))
            {
                return (T)xs.Deserialize(strReader);
            }
        }

        /// <summary>
        /// 序列化
        /// </summary>
        public static string SerializeXML(object obj)
        {
            using (StringWriter sw = new StringWriter())
            {
                // The serializer is built from obj's runtime type, so a derived object serializes
                // with its own members, and a null obj throws before any XML is written.
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(sw, obj);
                return sw.ToString();
            }
        }
    }
}
