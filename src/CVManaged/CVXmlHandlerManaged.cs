/*
 * Forwards XML requests to AppMgrCppSharp.XMLHandlerCppSharp, building a new handler on each call,
 * and provides a locale lookup that throws NotImplementedException.
 */
using System;
using System.Web;

namespace CVManaged
{
    public class XMLHandlerManaged
    {
        /// <summary>
        /// Same body as handleXMLReq below; xmlStr and errorString are passed by ref, so anything
        /// the handler writes to them reaches the caller.
        /// </summary>
        public int handleXMLReq_Service(uint userId, uint localeId, uint messageType, ref string xmlStr, ref string errorString)
        {
            return new AppMgrCppSharp.XMLHandlerCppSharp().handleXMLRequest(userId, localeId, messageType, ref xmlStr, ref errorString);
        }

        public int handleXMLReq(uint userId, uint localeId, uint messageType, ref string xmlStr, ref string errorString)
        {
            return new AppMgrCppSharp.XMLHandlerCppSharp().handleXMLRequest(userId, localeId, messageType, ref xmlStr, ref errorString);
        }
    }

    public class EvLocaleManaged
    {
        public EvLocaleManaged()
        {
        }

        /// <summary>
        /// Every call throws, whatever localeName holds.
        /// </summary>
        public int getCvLocaleId(string localeName)
        {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
    }
}
