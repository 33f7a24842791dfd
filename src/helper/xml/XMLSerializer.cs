/*
 * Serializes an object to a UTF-8 XML string headed by an xml-stylesheet processing instruction
 * that points to edrm11.xsl. SerializeObject builds a new serializer and writer over a memory
 * stream, writes the instruction, serializes the object and decodes the stream's bytes; any
 * exception is logged and null is returned.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.helper.xml
{
    public class XMLSerializer
    {
        private XmlTextWriter xmlTextWriter = null;

        private XmlSerializer xs = null;

        public string SerializeObject(Object pObject, Type type, string urlPrefix)
        {
            string mthdName = "XMLSerializer:SerializeObject";

            try
            {
                MemoryStream memoryStream = new MemoryStream();
                // The serializer and writer are built on each call, so every call uses its own
                // type and writes into its own stream.
                xs = new XmlSerializer(type);
                xmlTextWriter = null;
                if (xmlTextWriter == null)
                {
                    xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);

                    // With the prefix "abc" the href is "abc/xmlView/edrm11.xsl"; with a null or
                    // empty prefix it is just "edrm11.xsl".
                    string processingInstruction = string.Format("type='text/xsl' href='{0}edrm11.xsl'",
                                                    string.IsNullOrEmpty(urlPrefix) ? string.Empty :
                                                                    urlPrefix + "/xmlView/"
                                                    );
                    // Written before the object, so the instruction comes ahead of the root
                    // element.
                    xmlTextWriter.WriteProcessingInstruction("xml-stylesheet", processingInstruction);
                }
                xs.Serialize(xmlTextWriter, pObject);
                // Reads the writer's own stream, which is the stream created at the top of
                // this call.
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                return UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(mthdName, e);
                // Callers get null, not an empty string, when serialization fails.
                return null;
            }
        }

        String UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }
    }
}
