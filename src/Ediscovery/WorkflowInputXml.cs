using System.Xml;

namespace com.pelvevel.biz.Ediscovery
{
    internal static class WorkflowInputXml
    {
        /// <summary>An element named after the workflow input.</summary>
        internal static XmlElement CreateElement(this XmlDocument doc, WorkflowInput name)
        {
            return doc.CreateElement(name.ToString());
        }
    }
}
