using System;
using System.IO;
using System.Xml.Serialization;

namespace Beldevo.Year_2020_Rep.Unity
{
    public class XmlSerializerHelper
    {
        /// <summary>
        /// 对象序列化为xml
        /// </summary>
        public static string ObjectToXml(object obj)
        {
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// xml反序列化为对象
        /// </summary>
        /// <param name="xml">xml文本</param>
        /// <param name="extraTypes">序列化时另需的类型，可为null</param>
        public static T XmlToObject<T>(string xml, Type[] extraTypes)
        {
            XmlSerializer serializer = extraTypes == null ? new XmlSerializer(typeof(T)) : new XmlSerializer(typeof(T), extraTypes);
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
