// Stand-in for the web server's channel to the management server's XML interface (DM2WebDB.CommServ.XMLHandler).
namespace DM2WebLib
{
    public class HandleXMLReqInterface
    {
        private readonly uint userId;

        public HandleXMLReqInterface(uint userId)
        {
            this.userId = userId;
        }

        /// <summary>Sends the request XML with the message tag; returns the reply XML (which the handler writes over the request) and sets resp's error from the call.</summary>
        public string Invoke(string methodName, string apiRequest, uint messageTag, ref DM2ContentIndexingMsg.GenericResp resp, string context)
        {
            string request = apiRequest;
            string reply = string.Empty;
            int error = DM2WebDB.CommServ.XMLHandler.HandleXMLReq(userId, 0, messageTag, ref request, ref reply);
            resp.errorCode = error;
            resp.errorMessage = error == 0 ? string.Empty : reply;
            return error == 0 ? request : null;
        }

        public string Invoke(string methodName, string apiRequest, uint messageTag, ref CVGuiMsg.GenericResp resp, string context)
        {
            DM2ContentIndexingMsg.GenericResp callResp = new DM2ContentIndexingMsg.GenericResp();
            string reply = Invoke(methodName, apiRequest, messageTag, ref callResp, context);
            resp = resp ?? new CVGuiMsg.GenericResp();
            resp.errorCode = callResp.errorCode;
            resp.errorMessage = callResp.errorMessage;
            return reply;
        }
    }
}
