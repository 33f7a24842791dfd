using System.Text;

namespace XmlManagedMsg
{
    /// <summary>
    /// Decodes one length-prefixed record of an action-log file: the record holds a message encoded as UTF-8 XML.
    /// </summary>
    public class CVBinaryDecoder
    {
        private readonly CVXMLDecoder xmlDecoder = new CVXMLDecoder();

        public object UnserializeObject(byte[] data)
        {
            return data == null || data.Length == 0 ? null : xmlDecoder.UnserializeObject(Encoding.UTF8.GetString(data));
        }
    }
}
