/*
 * Gives each derived message type an EncodeWrapper that passes the instance itself to
 * XMLEncoder.encode to get its XML.
 */
namespace AppMsg
{
    public abstract class XmlMsg
    {
        public string EncodeWrapper()
        {
            return XmlManagedMsg.XMLEncoder.encode(this);
        }
    }
}
