/*
 * Wraps a stored result item's appSpecific element, adding an EMail node only when an eMail child
 * is present.
 */
using System.Xml.Linq;
using DM2WebDB;

namespace DM2WebLib.Result_XML_Classes
{
    /// <summary>The application-specific part (appSpecific) of a stored result item.</summary>
    public class AppTypeSpecific : dmResultBase
    {
        public AppTypeSpecific(XElement appSpecific)
        {
            XElement eMail = ResultItem.Child(appSpecific, "eMail");
            if (eMail != null)
            {
                // Keyed by the type's full name, "DM2WebLib.Result_XML_Classes.EMail".
                nodes[typeof(EMail).ToString()] = new EMail(eMail);
            }
        }
    }
}
