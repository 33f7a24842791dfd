using System.Xml;

namespace DM2WebLib.Utils
{
    public static class XmlUtil
    {
        /// <summary>The assembly the data contracts are compiled into: this library.</summary>
        public static string GetDataContractAssemblyName()
        {
            return typeof(XmlUtil).Assembly.GetName().Name;
        }

        public static XmlDocument PrepareXmlDocument(string xml)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            return doc;
        }
    }
}
