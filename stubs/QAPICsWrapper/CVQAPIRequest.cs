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

        /// <summary>Stores the request; of the client family's ADDCLIENT, a pseudo-client request adds the client it names and an instance request adds an
        /// instance to the client it names (instance rows), each answering its entity; any other request is an error naming it.</summary>
        public static string ExecuteQAPIReqXMLResult(int userId, string token, int commCellId, string functionName, string request, string apiFamily, string actionType, uint wlevel, string cmdParams, string inputFile, bool isFileOutput, string outputFile)
        {
            DM2WebDB.WebDbStore.Insert("qapiRequest", "userId", userId, "family", apiFamily, "action", actionType, "xml", request);
            XElement req = XElement.Parse(request);
            string root = req.Name.LocalName.Replace("Request", "Response").Replace("Req", "Resp");
            bool addClient = apiFamily == ((int)QCOMMANDS.m_CVAPI_CMD_CLIENT).ToString() && actionType == ((int)QAPI_OperationSubType.ADDCLIENT).ToString();
            if (addClient && req.Name.LocalName == "CreateInstanceRequest")
            {
                string client = DM2WebDB.CommServ.XMLHandler.First(req, "clientId");
                if (DM2WebDB.WebDbStore.Find("client", "id", client) == null)
                    return Answer(root, 2, "No client " + client, null);
                int instanceId = DM2WebDB.WebDbStore.NewId("instance", "id");
                DM2WebDB.WebDbStore.Insert("instance", "id", instanceId, "clientId", client, "name", DM2WebDB.CommServ.XMLHandler.First(req, "instanceName"), "applicationId", DM2WebDB.CommServ.XMLHandler.First(req, "applicationId"));
                return Answer(root, 0, null, new XElement("entity", new XElement("instanceId", instanceId), new XElement("clientId", client)));
            }
            if (!addClient || req.Name.LocalName != "CreatePseudoClientRequest")
                return Answer("GenericResponse", 2, "Unknown request " + req.Name.LocalName + " (family " + apiFamily + ", action " + actionType + ")", null);
            string name = (string)req.Element("entity")?.Element("clientName") ?? req.Descendants().Select(e => (string)e.Attribute("clientName") ?? (e.Name.LocalName == "clientName" ? e.Value : null)).FirstOrDefault(n => !string.IsNullOrEmpty(n));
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
