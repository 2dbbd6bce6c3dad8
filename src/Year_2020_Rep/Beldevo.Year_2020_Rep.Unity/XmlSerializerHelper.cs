/*
 * Converts objects to and from XML text with XmlSerializer. Deserializing with extra types reuses
 * one cached serializer per combination of types, keyed by their assembly-qualified names.
 * ObjectToXml, and deserializing without extra types, build a new serializer on each call.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Beldevo.Year_2020_Rep.Unity
{
    public class XmlSerializerHelper
    {
        /// <summary>
        /// 带另需类型的序列化器每次都会生成新的程序集，按类型缓存
        /// </summary>
        private static readonly ConcurrentDictionary<string, XmlSerializer> Serializers = new ConcurrentDictionary<string, XmlSerializer>();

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
            // The key keeps the order of extraTypes, so the same types in another order get a
            // separate cache entry.
            XmlSerializer serializer = extraTypes == null ? new XmlSerializer(typeof(T))
                : Serializers.GetOrAdd(string.Join(";", new[] { typeof(T) }.Concat(extraTypes).Select(t => t.AssemblyQualifiedName)), key => new XmlSerializer(typeof(T), extraTypes));
            using (StringReader reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }
    }
}
