/*
 * Rebuilds an object of a given type from an XML string. The text is encoded as UTF-8 bytes and
 * XmlSerializer reads them from a memory stream. Nothing is caught here, so deserialization errors
 * reach the caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using com.pelvevel.biz.legacy;
using System.Xml.Schema;

namespace com.pelvevel.biz.helper.xml
{
    public class XMLDeSerializer
    {
        public Object DeserializeObject(string pXmlizedString, Type type)
        {
            XmlSerializer xs = new XmlSerializer(type);
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            return xs.Deserialize(memoryStream);
        }
 
        byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }
    }
}
