using XmlManagedMsg;

namespace DM2WebLib
{
    /// <summary>XML reading and writing of message objects, as XMLEncoder and XMLDecoder do it.</summary>
    public static class XMLHelper
    {
        public static string encode(object obj)
        {
            return XMLEncoder.encode(obj);
        }

        public static object ReadXml(string xml, object target)
        {
            return XMLDecoder.ReadXml(xml, target);
        }
    }
}
