/*
 * Sends email notifications by building localized messages and passing them to the platform's mail
 * handling. NotifySyncBlackList finds the user and address for a client/subclient and reads the
 * template, console URL and sender from global parameters. It then builds a subject and body from
 * localized event messages and posts a SendEmailReq through the XML request handler. Any failure
 * is logged and becomes a false return. The locale comes from a "locale" request header, cut to
 * its first comma-separated entry and mapped to a numeric id, or 0 when the header is absent.
 * SendEmail separately passes a template mail request to cvSMTPEmailTemplateMgr and logs the
 * result.
 */
using DM2WebDB;
using DM2WebLib.Utils;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using com.pelvevel.biz.legacy;

namespace DM2WebLib
{
    /*****************************************************************
	 * This class is used to send email notifications 
	 ****************************************************************/
    public class EmailUtil
    {
        /// <summary>
        /// Returns true only after the request handler and the decoded response both report error
        /// code 0; every exception on the way is caught and logged.
        /// </summary>
        public bool NotifySyncBlackList(int clientID, int subclientId)
        {
            string subject = String.Empty;
            string body = String.Empty;
            string bodyHeader = String.Empty;
            string friendlyClientName = String.Empty;
            Int32 nEmailUserID;
            Int32 nClientID;
            string strUserEmail = String.Empty;
            Boolean bSendMailSuccess = false;

            try
            {
                dmGlobalParam dmGlbl = new dmGlobalParam();
                dmClient dmClient = new dmClient();

                string unresolvedMessage = string.Format("Unable to resolve user information for subclient[{0}] and Client[{1}] the logged in User", subclientId, clientID);
                // Fails when the lookup returns false, yields user id 0 or yields a blank address;
                // nClientID from this call is used later in the link.
                if (!dmClient.GetUserInfo(clientID, subclientId, out nClientID, out nEmailUserID, out strUserEmail) || 
                    nEmailUserID == 0 || String.IsNullOrWhiteSpace(strUserEmail))
                {
                    throw new Exception(unresolvedMessage);
                }
                
                // The null-coalescing makes a missing parameter and an empty one take the same
                // exception path.
                string strEmailTemplate = (string)dmGlbl.GetGlobalParam("WebserverEmailMessageTemplate") ?? "";
                if (String.IsNullOrWhiteSpace(strEmailTemplate))
                {
                    throw new Exception("WebserverEmailMessageTemplate not found in DB.");
                }

                string strWebmaster = (string)dmGlbl.GetGlobalParam("WebConsoleURL") ?? "";
                if (String.IsNullOrWhiteSpace(strWebmaster))
                {
                    throw new Exception("WebConsoleURL not found in DB.");
                }

                string strAdmin = (string)dmGlbl.GetGlobalParam("EVSMTPSender") ?? "";
                if (String.IsNullOrWhiteSpace(strWebmaster))
                {
                    throw new Exception("EVSMTPSender not found in DB.");
                }

                // Locale id 0 is used when no locale header is present.
                int nLocaleId = GetLocaleId();

                dmClient.GetClient(out friendlyClientName, clientID);                

                // Keeps the text before "/clientDetails/", so "prefix/clientDetails/rest" becomes
                // "prefix/browse/syncedClientList.jsp?clientId=" plus nClientID. A URL without
                // that marker makes IndexOf return -1, and Substring then throws into the catch,
                // giving false.
                strWebmaster = strWebmaster.Substring(0, strWebmaster.IndexOf("/clientDetails/"));
                strWebmaster += "/browse/syncedClientList.jsp?clientId=" + nClientID;

                // Arguments are pushed in the order the first message's placeholders use them:
                // client name, then the link twice.
                CVManaged.EvEventManaged objEvEventManaged = new CVManaged.EvEventManaged();
                objEvEventManaged.push(friendlyClientName);
                objEvEventManaged.push(strWebmaster);
                objEvEventManaged.push(strWebmaster);
                objEvEventManaged.evPrintf(587205573u, out bodyHeader, 1024, (uint)nLocaleId);

                if (!String.IsNullOrEmpty("webserverEmailTemplate"))
                    bodyHeader = strEmailTemplate.Replace("$MESSAGE_CONTENT", bodyHeader);

                objEvEventManaged.evPrintf(587205572u, out subject, 1024, (uint)nLocaleId);
                // The second localized message becomes the title inside the body, and $PROBLEM is
                // cleared because this notice has no problem text.
                bodyHeader = bodyHeader.Replace("$MESSAGE_TITLE", subject);
                bodyHeader = bodyHeader.Replace("$PROBLEM", string.Empty);

                // The client name is pushed again as the argument for the third message.
                objEvEventManaged.push(friendlyClientName);
                objEvEventManaged.evPrintf(587205571u, out body, 1024, (uint)nLocaleId);

                // The third formatted message is sent as the mail subject, and the template-filled
                // header is sent as the body.
                var req = new AppMsg.SendEmailReq
                {
                    fromEmail = strAdmin,
                    toEmail = strUserEmail,
                    subject = body,
                    body = bodyHeader
                };

                var xmlReq = XMLHelper.encode(req);

                var rspError = "";
                var retCode = 0;

                var rsp = new AppMsg.GenericResp();

                CVManaged.XMLHandlerManaged objXHR = new CVManaged.XMLHandlerManaged();
                // xmlReq is passed by ref and parsed below as the reply, so the handler is relied
                // on to overwrite it with the response XML.
                retCode = (int)
                    objXHR.handleXMLReq((uint)nEmailUserID, (uint)nLocaleId, 508919594u, ref xmlReq, ref rspError);

                XMLHelper.ReadXml(xmlReq, rsp);
                // A nonzero errorCode in the reply overrides the handler's return code and
                // message, so either source can make the send fail.
                if(rsp != null && rsp.errorCode != 0)
                {
                    retCode = (int)rsp.errorCode;
                    rspError = rsp.errorMessage;
                }

                if (retCode != 0)
                {
                    throw new Exception(string.Format("Error sending email to user [{0}], emailaddress [{1}], errorcode [{2}], errorMessage [{3}]", 
                        nEmailUserID, strUserEmail, retCode, rspError));
                }

                GlobalInitializer.getLogger().DebugLvl("NotifySyncBlackList", 1, "Email sent to user [{0}], emailaddress [{1}]", nEmailUserID, strUserEmail);
                bSendMailSuccess = true;
            }
            catch(Exception ex)
            {
                // Only the message is logged, at level 1; the caller learns of the failure only
                // through the false return.
                GlobalInitializer.getLogger().DebugLvl("NotifySyncBlackList", 1, ex.Message);
            }

            return bSendMailSuccess;
        }

        /// <summary>
        /// Maps a locale name to the platform's numeric locale id through the managed locale
        /// helper.
        /// </summary>
        private int getCvLocaleId(string localeName)
        {
            CVManaged.EvLocaleManaged objELocale = new CVManaged.EvLocaleManaged();
            return objELocale.getCvLocaleId(localeName);
        }

        /// <summary>
        /// Returns 0 for a null, empty or whitespace locale header, otherwise the id of its first
        /// entry.
        /// </summary>
        private int GetLocaleId()
        {
            var FUNCTION_ENTRY_NAME = "EmailUtil::GetLocaleId";
            String LOCALE = GetLocaleString();
            Int32 nLocaleId = 0;

            if (!String.IsNullOrWhiteSpace(LOCALE))
            {
                string locale = string.Empty;
                int idx = LOCALE.IndexOf(",");
                // For "en_US,fr" idx is 5, giving "en_US". Because idx must be above 0, a leading
                // comma such as ",en" leaves the whole string unchanged.
                if (idx > 0)
                {
                    locale = LOCALE.Substring(0, idx);
                }
                else
                    locale = LOCALE;

                nLocaleId = getCvLocaleId(locale);
                GlobalInitializer.getLogger().DebugLvl(FUNCTION_ENTRY_NAME, 2, "Got locale name:[{0}], id[{1}]", locale, nLocaleId);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl(FUNCTION_ENTRY_NAME, 2, "Locale string is empty, defaulting localeId to 0");
            }

            return nLocaleId;
        }

        private String GetLocaleString()
        {
            var operationContext = OperationContext.Current;
            String LOCALE = string.Empty;

            // "httpRequest" is the key under which WCF stores the HttpRequestMessageProperty. If
            // the header is missing, the indexer yields null, and GetLocaleId treats that as
            // empty.
            if(operationContext != null && operationContext.IncomingMessageProperties.ContainsKey("httpRequest"))
            {
                HttpRequestMessageProperty httpRequest = operationContext.IncomingMessageProperties["httpRequest"] as HttpRequestMessageProperty;
                LOCALE = httpRequest?.Headers["locale"];
            }
            else if(WebOperationContext.Current?.IncomingRequest?.Headers?.AllKeys?.Contains("locale", StringComparer.InvariantCultureIgnoreCase) == true)
            {
                LOCALE = WebOperationContext.Current.IncomingRequest.Headers["locale"];
            }

            return LOCALE;
        }

        /// <summary>
        /// Encodes the request to XML, sends it through the template mail manager with the caller's
        /// user and locale ids, logs the outcome and returns the manager's response unchanged.
        /// </summary>
        public ApiMsg.GenericResp SendEmail(int userId, int localeId, ApiMsg.SendEmailTemplateMailRequest templateMailReq)
        {
            var req = XMLHelper.encode(templateMailReq);

            LogUtil.getLogger().DebugLvl("EmailUtil::SendEmail", 5
                , "Sending Email request [{0}]", req);

            var res = new cvSMTPEmailTemplateMgr().SendEmailTemplateMail(userId, localeId, req);

            // Recipients are joined with ";" for the log lines only; the request itself is not
            // changed.
            var toEmailIds = StringUtil.JoinValues(";", templateMailReq?.toEmails);
            // Failures are logged together with the full encoded request so the failed send can be
            // traced; success logs only the user, recipients and template id.
            if(res.errorCode != 0)
            {
                LogUtil.getLogger().DebugLvl("EmailUtil::SendEmail", 1,
                    $"Failure in sending mail to user [{userId}:{toEmailIds}] for template [{templateMailReq.templateTypeId}]. Reason: ErrorCode:[{res.errorCode}] Message[{res.errorMessage}] FullReq:[{req}]");
            }
            else
            {
                LogUtil.getLogger().DebugLvl("EmailUtil::SendEmail", 1,
                    $"Successfully sent mail to user [{userId}:{toEmailIds}] for template [{templateMailReq.templateTypeId}]. ");
            }

            return res;
        }
    }
}
