/*
 * Decodes a SecurityResp by passing the document's OuterXml to XMLDecoder.ReadXml; a null document
 * throws a NullReferenceException.
 */
using System.Xml;

namespace CvXmlMsg
{
    public static class Utility
    {
        public static SecurityAPI.SecurityResp ReadSecurityRespXml(XmlDocument doc)
        {
            return XmlManagedMsg.XMLDecoder.ReadXml<SecurityAPI.SecurityResp>(doc.OuterXml);
        }
    }
}
