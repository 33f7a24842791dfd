using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    /// <summary>
    /// Reads message objects from XML with XmlSerializer: into an object of a known type, or, given
    /// only the XML, into the type whose XML root name is the document's root element.
    /// </summary>
    public static class XMLDecoder
    {
        private static readonly ConcurrentDictionary<string, Type> rootTypes = new ConcurrentDictionary<string, Type>();
        private static readonly ConcurrentDictionary<(Type, string), XmlSerializer> renamedSerializers = new ConcurrentDictionary<(Type, string), XmlSerializer>();

        /// <summary>Fills target with what the XML holds (fields the XML lacks keep their values) and returns it; with no target, as ReadXml(xml).</summary>
        public static object ReadXml(string xml, object target)
        {
            if (target == null)
                return ReadXml(xml);
            object read = Decode(xml, target.GetType(), getRootName(xml));
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = field.GetValue(read);
                if (value != null)
                    field.SetValue(target, value);
            }
            return target;
        }

        public static object Unserialize(string xml, object target)
        {
            return ReadXml(xml, target);
        }

        /// <summary>
        /// Into target where given; else into the type of the namespace (in this assembly, where the
        /// data contracts are) whose name is the root element's, or any message type of that root name.
        /// </summary>
        public static object ReadXml(string xml, object target, string typeNamespace, string assemblyName)
        {
            if (target != null)
                return ReadXml(xml, target);
            string rootName = getRootName(xml);
            Type type = string.IsNullOrEmpty(typeNamespace) ? null : typeof(XMLDecoder).Assembly.GetType(typeNamespace + "." + rootName);
            return type != null ? Decode(xml, type) : ReadXml(xml);
        }

        /// <summary>Into the type named (in the namespace given), or, with no name, as ReadXml finds it by the root element.</summary>
        public static object Unserialize(string xml, string typeName, string typeNamespace, string assemblyName)
        {
            Type type = string.IsNullOrEmpty(typeName) ? null
                : typeof(XMLDecoder).Assembly.GetType(string.IsNullOrEmpty(typeNamespace) ? typeName : typeNamespace + "." + typeName);
            return type != null ? Decode(xml, type) : ReadXml(xml, null, typeNamespace, assemblyName);
        }

        /// <summary>The message tag of the reply the XML holds (by its root element), or null for a reply no tag names.</summary>
        public static Enum getTagType(string xml)
        {
            switch (getRootName(xml))
            {
                case nameof(AppMsg.CreatePseudoClientResponse):
                    return TMMsgMsg.CVTMMsgTags.TM_CMD_CREATEPSEUDOCLIENT_RSP;
                default:
                    return null;
            }
        }

        private static string getRootName(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement.LocalName;
        }

        public static T ReadXml<T>(string xml)
        {
            return (T)Decode(xml, typeof(T));
        }

        public static object Decode(string xml, Type type)
        {
            using (StringReader reader = new StringReader(xml))
                return XMLEncoder.GetSerializer(type).Deserialize(reader);
        }

        /// <summary>Into the type given, under the document's own root name where it is not the type's (a message converted into another).</summary>
        private static object Decode(string xml, Type type, string rootName)
        {
            XmlRootAttribute root = type.GetCustomAttribute<XmlRootAttribute>();
            if (rootName == (string.IsNullOrEmpty(root?.ElementName) ? type.Name : root.ElementName))
                return Decode(xml, type);
            XmlSerializer serializer = renamedSerializers.GetOrAdd((type, rootName), k => new XmlSerializer(k.Item1, new XmlRootAttribute(k.Item2) { Namespace = root?.Namespace }));
            using (StringReader reader = new StringReader(xml))
                return serializer.Deserialize(reader);
        }

        /// <summary>Returns the message the XML holds, or null where no message type has its root name.</summary>
        public static object ReadXml(string xml)
        {
            Type type = FindRootType(getRootName(xml));
            return type == null ? null : Decode(xml, type);
        }

        private static Type FindRootType(string rootName)
        {
            return rootTypes.GetOrAdd(rootName, name =>
            {
                Type[] types = typeof(XMLDecoder).Assembly.GetTypes();
                foreach (Type t in types)
                {
                    XmlRootAttribute root = t.GetCustomAttribute<XmlRootAttribute>();
                    if (root != null && root.ElementName == name)
                        return t;
                }
                return types.FirstOrDefault(t => t.IsPublic && t.IsClass && !t.IsAbstract && t.Name == name);
            });
        }
    }
}
