using System.Xml.Linq;
using DM2WebDB;

namespace DM2WebLib.Result_XML_Classes
{
    /// <summary>The e-mail part (appSpecific/eMail) of a stored result item.</summary>
    public class EMail : dmResultBase
    {
        public string Links;

        public EMail(XElement eMail)
        {
            Links = ResultItem.Value(eMail, "links");
        }
    }
}
