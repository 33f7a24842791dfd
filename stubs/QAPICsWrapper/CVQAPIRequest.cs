// Stand-in for the QSDK API request wrapper: requests go to the management-server stand-in; adding a client creates it with the next client id.
using System;
using System.Linq;
using System.Xml.Linq;

namespace QAPICsWrapper
{
    public class CVQAPIRequest
    {
        public enum QCOMMANDS
        {
            m_CVAPI_CMD_CLIENT = 2
        }

        public enum QAPI_OperationSubType
        {
            ADDCLIENT = 1
        }

        /// <summary>Stores the request; an ADDCLIENT request of the client family adds the client it names and answers its entity.</summary>
        public static string ExecuteQAPIReqXMLResult(int userId, string token, int commCellId, string functionName, string request, string apiFamily, string actionType, uint wlevel, string cmdParams, string inputFile, bool isFileOutput, string outputFile)
        {
            DM2WebDB.WebDbStore.Insert("qapiRequest", "userId", userId, "family", apiFamily, "action", actionType, "xml", request);
            XElement req = XElement.Parse(request);
            string root = req.Name.LocalName.Replace("Request", "Response").Replace("Req", "Resp");
            if (apiFamily != ((int)QCOMMANDS.m_CVAPI_CMD_CLIENT).ToString() || actionType != ((int)QAPI_OperationSubType.ADDCLIENT).ToString())
                return Answer(root, 0, null, null);
            string name = req.Descendants().Select(e => (string)e.Attribute("clientName") ?? (e.Name.LocalName == "clientName" ? e.Value : null)).FirstOrDefault(n => !string.IsNullOrEmpty(n));
            if (name == null || DM2WebDB.WebDbStore.Find("client", "name", name) != null)
                return Answer(root, 2, name == null ? "No client name" : "Client " + name + " exists", null);
            int clientId = DM2WebDB.WebDbStore.NewId("client", "id");
            DM2WebDB.WebDbStore.Insert("client", "id", clientId, "name", name, "hostName", name, "guid", Guid.NewGuid().ToString(), "isPseudo", 1);
            return Answer(root, 0, null, new XElement("entity", new XElement("clientId", clientId), new XElement("clientName", name)));
        }

        private static string Answer(string root, int errorCode, string errorString, XElement entity)
        {
            return DM2WebDB.CommServ.XMLHandler.Shape(new XElement(root, new XElement("response", new XElement("errorCode", errorCode), new XElement("errorString", errorString), entity))).ToString();
        }
    }
}
