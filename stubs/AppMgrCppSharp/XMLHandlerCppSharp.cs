// Stand-in for the native side of the management server's XML interface (AppMgrCppSharp.XMLHandlerCppSharp): hands each request to the management-server stand-in.
namespace AppMgrCppSharp
{
    public class XMLHandlerCppSharp
    {
        /// <summary>The reply comes back in xml, an error text in error; returns the handler's code.</summary>
        public int handleXMLRequest(uint userId, uint localeId, uint messageType, ref string xml, ref string error)
        {
            return DM2WebDB.CommServ.XMLHandler.HandleXMLReq(userId, localeId, messageType, ref xml, ref error);
        }
    }
}
