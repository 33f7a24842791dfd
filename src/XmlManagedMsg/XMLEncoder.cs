/*
 * Writes objects as XML text through one cached XmlSerializer per runtime type; XMLDecoder reads
 * through the same cache. Helpers replace characters XML cannot hold, and give an encoding for log
 * lines that cannot throw.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace XmlManagedMsg
{
    /// <summary>
    /// Writes message objects as XML with XmlSerializer, without the XML declaration and the
    /// default xsi/xsd namespace declarations.
    /// </summary>
    public class XMLEncoder
    {
        /// <summary>
        /// GetOrAdd lets concurrent callers share one serializer per type; two threads racing on a
        /// new type may each build one, but only one is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        internal static XmlSerializer GetSerializer(Type type)
        {
            return serializers.GetOrAdd(type, t => new XmlSerializer(t));
        }

        public static string encode(object obj)
        {
            return encode(obj, false);
        }

        public static string encode(object obj, bool indent)
        {
            // A null object gives the empty string rather than an exception.
            if (obj == null)
                return string.Empty;
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Passing this single empty prefix-to-namespace mapping, rather than no namespaces
            // object, is what stops the serializer adding its own declarations.
            ns.Add(string.Empty, string.Empty);
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false), Indent = indent };
            StringBuilder sb = new StringBuilder();
            // The writer must be disposed before sb is read, so its buffered output is flushed
            // into the builder.
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
                GetSerializer(obj.GetType()).Serialize(writer, obj, ns);
            return sb.ToString();
        }

        /// <summary>The text with each character XML cannot hold replaced by '?'.</summary>
        public static string EncodeInvalidXMLChar(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            StringBuilder sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                    sb.Append(text[i]).Append(text[++i]);
                else
                    sb.Append(XmlConvert.IsXmlChar(text[i]) ? text[i] : '?');
            }
            return sb.ToString();
        }

        /// <summary>encode writes without indentation already.</summary>
        public void SetNoIndent()
        {
        }

        /// <summary>
        /// Instance form of the static encode, without indentation.
        /// </summary>
        public string encodeObject(object obj)
        {
            return encode(obj);
        }

        /// <summary>As encode, but never throws: a log line must not fail its caller.</summary>
        public static string encodeForLogging(object obj)
        {
            try
            {
                return encode(obj);
            }
            catch (Exception e)
            {
                // The failure's message is kept in the returned text so the log shows why the
                // object could not be written.
                return "(not encodable: " + e.Message + ")";
            }
        }
    }
}
