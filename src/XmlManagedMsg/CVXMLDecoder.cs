/*
 * Turns XML text into an object whose type is chosen by the document's root element name. It reads
 * only as far as the root to get that name, then finds a public, concrete class of this assembly
 * with exactly that name and a parameterless constructor. The lookup is cached per name. The whole
 * text is then deserialized as that type under the same root name. Null or empty text, and roots
 * that match no class, give null.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    /// <summary>
    /// Decodes a message whose type is known only by the name of its root element.
    /// </summary>
    public class CVXMLDecoder
    {
        private static readonly ConcurrentDictionary<string, Type> typesByName = new ConcurrentDictionary<string, Type>();

        public object UnserializeObject(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            string rootName;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                rootName = reader.LocalName;
            }
            // A name that matches no class is cached as null, so later calls with it skip the
            // assembly scan and return null at once.
            Type type = typesByName.GetOrAdd(rootName, FindMessageType);
            if (type == null)
            {
                return null;
            }
            // The explicit root attribute makes the serializer accept the document's own element
            // name even where the type declares another root.
            XmlSerializer serializer = new XmlSerializer(type, new XmlRootAttribute(rootName));
            using (StringReader text = new StringReader(xml))
            {
                return serializer.Deserialize(text);
            }
        }

        private static Type FindMessageType(string name)
        {
            return typeof(CVXMLDecoder).Assembly.GetTypes().FirstOrDefault(t => t.IsPublic && t.IsClass && !t.IsAbstract
                && t.Name == name && t.GetConstructor(Type.EmptyTypes) != null);
        }
    }
}
