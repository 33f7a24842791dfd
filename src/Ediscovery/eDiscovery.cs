/*
 * Serves eDiscovery client properties, entity extraction rules, eligible DC plans and NAS browse
 * results to HTTP callers. Each method either sends encoded XML through XMLHandler.HandleXMLReq or
 * delegates to dbEdiscovery. The request builder produces the object that getEDiscoveryClient
 * encodes and sends. Handler-based methods read the reply back from the same ref string that
 * carried the request, and on a non-zero result they decode the reply's first error entry. HTTP
 * status is held by the base module: it is set to OK on construction and on success, and is mapped
 * from the error code through GetHttpErrorCodeFromExitCode before an exception is thrown.
 */
using System;
using System.Net;
using System.Web;
using DM2WebDB.sea;
using DM2WebDB.CommServ;
using DM2WebLib;
using DM2WebLib.InfoRetrieval;
using DM2WebLib.Utils;
using FAAddUser.com.pelvevel.biz.iondemand.shared;
using com.pelvevel.biz.http;
using Microsoft.Win32;
using XmlManagedMsg;
namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// HTTP module whose methods share one lazily created logger and report their outcome through
    /// the status kept by HttpBaseModule.
    /// </summary>
    public class eDiscovery : HttpBaseModule
    {
        /// <summary>
        /// Backing field for logger; it stays null until the property is first read.
        /// </summary>
        private EvDebugDM2Wrapper _logger;
        /// <summary>
        /// Fetches the logger from LogUtil on first access and returns that same instance on later
        /// reads.
        /// </summary>
        public EvDebugDM2Wrapper logger
        {
            get
            {
                if (this._logger == null)
                    _logger = LogUtil.getLogger();
                return _logger;
            }

        }

        /// <summary>
        /// Starts every instance in the OK status, so a method that returns without setting a
        /// status leaves OK in place.
        /// </summary>
        public eDiscovery()
        {
            this.SetStatus(HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds a get request that carries the caller's user and locale. A non-zero clientId
        /// targets that one client. A clientId of 0 sends no client entity and sets allEntities
        /// instead, so the query covers every client. eDiscoveryType defaults to eDiscoveryClient.
        /// </summary>
        public AppMsg.GetEDiscoveryClientPropertiesRequest getEDiscoveryClientRequest(AppMsg.ListPropertyLevels level, int localeId, int userId, int clientId,AppMsg.EDiscoverySubType eDiscoveryType= AppMsg.EDiscoverySubType.eDiscoveryClient)
        {
            AppMsg.GetEDiscoveryClientPropertiesRequest req = new AppMsg.GetEDiscoveryClientPropertiesRequest();
            req.processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo();
            req.processinginstructioninfo.user = new CvEntitiesMsg.UserEntity();
            req.processinginstructioninfo.user.userId = userId;
            req.processinginstructioninfo.locale = new CvEntitiesMsg.LocaleEntity();
            req.processinginstructioninfo.locale.localeId = localeId;
            req.filterOptions = new AppMsg.ListOptions();
            req.filterOptions.propertyLevel = level;
            if(clientId != 0)
                req.eDiscoveryClient = new CvEntitiesMsg.ClientEntity() { clientId = clientId };
            else
                req.filterOptions.allEntities = true;
            
            req.eDiscoverySubType = eDiscoveryType;
            return (req);
        }


        public string getEDiscoveryClient(AppMsg.GetEDiscoveryClientPropertiesRequest request, int localeId, int loggedUserId)
        {
            string resultXML = string.Empty;
            // A null request is rejected with error 1001 before any encoding or handler call.
            if (request == null)
            {
                throw new CustomException(1001, "Empty request received");
            }
            string snapReqXML = XMLHelper.encode(request);
            logger.DebugLvl("eDiscovery::getEDiscoveryClient", 10, "Request to get ediscovery client: " + snapReqXML);
            // The handler rewrites snapReqXML in place with its reply. That string, not resultXML,
            // is what gets logged, decoded on failure and returned.
            int result = XMLHandler.HandleXMLReq((uint)loggedUserId, (uint)localeId,
                   0x1E130D70, ref snapReqXML, ref resultXML);
            logger.DebugLvl("eDiscovery::getEDiscoveryClient", 5, "Response to get ediscovery client:: " + snapReqXML);

            if (result != 0)
			{
                // Stays 0 when the reply has no error entries, and GetHttpErrorCodeFromExitCode
                // maps 0 to 500.
                int exitCode = 0;
                AppMsg.GenericResponse resp = new AppMsg.GenericResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(snapReqXML, resp);
                // Only the first error entry supplies the message and code. For example, errorCode
                // 4 with errorString "not found" sets status 404 and throws an exception carrying
                // "not found".
                if (resp.response != null && resp.response.Count > 0)
                {
                    snapReqXML = resp.response[0].errorString;
                    exitCode = (int)resp.response[0].errorCode;
                }
                else
                {
                    snapReqXML = "Get user properties request processing failed";
                }
                 this.SetStatus(GetHttpErrorCodeFromExitCode(exitCode));
                throw new Exception(snapReqXML);
            }
            this.SetStatus(HttpStatusCode.OK);
            return snapReqXML;

        }

        /// <summary>
        /// Builds a set request that links clientId to the inventory data source and hands the
        /// encoded XML to dbEdiscovery rather than XMLHandler. No status is set here, so the
        /// instance keeps whatever status it already had, and the string from dbEdiscovery is
        /// returned as is.
        /// </summary>
        public string SetEDiscoveryClientProperties(int userId,int localeId, int clientId, int inventoryDataSourceId)
        {
            string resultXML=string.Empty;

            CvEntitiesMsg.ProcessingInstructionInfo instrInfo = new CvEntitiesMsg.ProcessingInstructionInfo()
            {
                user = new CvEntitiesMsg.UserEntity() { userId = userId },
                locale = new CvEntitiesMsg.LocaleEntity() { localeId = localeId }
            };

            AppMsg.SetEDiscoveryClientPropertiesRequest req = new AppMsg.SetEDiscoveryClientPropertiesRequest();
            req.processinginstructioninfo = instrInfo;
            req.eDiscoveryClientProp = new AppMsg.EDiscoveryClientProperties();
            req.eDiscoveryClientProp.eDiscoveryClient = new CvEntitiesMsg.ClientEntity();
            req.eDiscoveryClientProp.eDiscoveryClient.clientId = clientId;
            req.eDiscoveryClientProp.eDiscoveryClientInfo = new AppMsg.EDiscoveryInfo();
            req.eDiscoveryClientProp.eDiscoveryClientInfo.inventoryDataSource = new CvEntitiesMsg.SEADataSourceEntity();
            req.eDiscoveryClientProp.eDiscoveryClientInfo.inventoryDataSource.seaDataSourceId= inventoryDataSourceId;
            // Encoded with XMLEncoder directly, while the other methods in this class encode
            // through XMLHelper.encode.
            string encodedReq =XmlManagedMsg.XMLEncoder.encode(req);

            logger.debug("eDiscovery:SetEDiscoveryClientProperties",10, "Input to EDiscoverySetClientProperties {0} ", encodedReq);
    
            return new dbEdiscovery().SetEDiscoveryClientProperties(encodedReq);
        }

        /// <summary>
        /// Sets the value of Ediscovery Client properties
        /// </summary>
        /// <param name="xmlRequest">request xml</param>
        public string SetEDiscoveryClientProperties(string xmlRequest, int userId, int localeId)
        {
            // Sends the caller-supplied XML unchanged. The handler replaces reqXML with its reply,
            // which becomes the return value on success.
            string functionName = "eDiscovery:SetEDiscoveryClientProperties";
            string reqXML = xmlRequest;
            string resultXML = string.Empty;
            logger.DebugLvl(functionName, 10, "Request to get ediscovery client: " + reqXML);
            int result = XMLHandler.HandleXMLReq((uint)userId, (uint)localeId,
                   0x1E09B1E4, ref reqXML, ref resultXML);
            logger.DebugLvl(functionName, 5, "Response to get ediscovery client:: " + reqXML);

            // On failure this follows the same decode, status and throw steps as
            // getEDiscoveryClient.
            if (result != 0)
            {
                int exitCode = 0;
                AppMsg.GenericResponse resp = new AppMsg.GenericResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(reqXML, resp);
                if (resp.response != null && resp.response.Count > 0)
                {
                    reqXML = resp.response[0].errorString;
                    exitCode = (int)resp.response[0].errorCode;
                }
                else
                {
                    reqXML = "Get user properties request processing failed";
                }
                this.SetStatus(GetHttpErrorCodeFromExitCode(exitCode));
                throw new Exception(reqXML);
            }
            this.SetStatus(HttpStatusCode.OK);
            return reqXML;
        }

        /// <summary>
        /// Typed variant that reports failure as a return value: it never sets the status or
        /// throws. A result of 0 means success. On a non-zero handler result, the reply is decoded
        /// as a SetEDiscoveryClientPropertiesResponse and its errorCode replaces the handler
        /// result. If the reply has no response element, the raw handler result is returned
        /// instead.
        /// </summary>
        public int SetEDiscoveryClientProperties(AppMsg.SetEDiscoveryClientPropertiesRequest request, int userId, int localeId)
        {
            string functionName = "eDiscovery:SetEDiscoveryClientProperties";
            string resultXML = string.Empty;
            string reqXML = XMLHelper.encode(request);
            logger.DebugLvl(functionName, 10, "Request to get ediscovery client: " + reqXML);
            int resultCode = XMLHandler.HandleXMLReq((uint)userId, (uint)localeId,
                   0x1E09B1E4, ref reqXML, ref resultXML);

            logger.DebugLvl(functionName, 5, "Response to get ediscovery client:: " + reqXML);

            if (resultCode != 0)
            {
                AppMsg.SetEDiscoveryClientPropertiesResponse resp = new AppMsg.SetEDiscoveryClientPropertiesResponse();
                XmlManagedMsg.XMLDecoder.ReadXml(reqXML, resp);
                if (resp.response != null)
                {
                    resultCode = (int)resp.response.errorCode;
                }
            }
            return resultCode;
        }

        /// <summary>
        /// Gets the list of explicit policies with certain level of details along with all rules
        /// </summary>
        /// <param name="level">Level of details PL_LIST, PL_TOTAL, PL_NORMAL</param>
        /// <param name="getDisabled">To return disabled rules or not</param>
        /// <param name="userId">Request userId</param>
        /// <param name="localeId">Request LocaleId</param>
        /// <returns>Returns the list of explicit policies with rules in xml </returns>
        public string GetEntityExtractionRulesSet(AppMsg.ListPropertyLevels level, bool getDisabled, int userId, int localeId)
        {
            // Declared nullable only for the comparison below; an Item1 of 0 from dbEdiscovery
            // counts as success.
            int? successCode = 0;
            string responseXml = string.Empty;

            logger.DebugLvl("eDiscovery::GetEntityExtractionRulesSet", 1, "Executing AppEntityExtractionRulesGet..");
            // Item1 is the error code, Item2 the error message and Item3 the rules XML, as the log
            // line and the exception text read them.
            Tuple<int, string, string> appEntityExtractionRulesResult = new dbEdiscovery().GetEntityExtractionRulesSet(level, getDisabled, userId, localeId);

            logger.DebugLvl("eDiscovery::GetEntityExtractionRulesSet", 3, string.Format("XML Output from AppEntityExtractionRulesGet SP [{0}] with ErrorCode-[{1}],ErrorMessage-[{2}] ", appEntityExtractionRulesResult?.Item3, appEntityExtractionRulesResult?.Item1, appEntityExtractionRulesResult?.Item2));

            // A null tuple is treated as success: the status becomes OK and the method returns an
            // empty string below rather than throwing. Any non-zero code sets 500 and throws,
            // without mapping through GetHttpErrorCodeFromExitCode.
            if (appEntityExtractionRulesResult == null || successCode == appEntityExtractionRulesResult.Item1)
            {
                this.SetStatus(HttpStatusCode.OK);
            }
            else
            {
                //Set failure response data and throw
                this.SetStatus(HttpStatusCode.InternalServerError);
                throw new Exception(string.Format("User {0} failed to fetch Extraction rules due to error code -[{1}] and errorMsg-[{2}].", userId, appEntityExtractionRulesResult?.Item1, appEntityExtractionRulesResult?.Item2));
            }

            // Reached only on success; guards the Item3 access for the null-tuple case.
            if (appEntityExtractionRulesResult == null)
            {
                return string.Empty;
            }

            return appEntityExtractionRulesResult.Item3;
        }

        /// <summary>
        /// Gets the list of eligible DC plans
        /// </summary>
        /// <param name="userId">Request userId</param>
        /// <param name="simPackageId">SIM Package id</param>
        /// <param name="contentAnalyzerEnabled">Flag to indicate if content analyser policy enabled or not</param>
        /// <param name="entityPolicyEnabled">Flag to indicate if entity policy enabled or not</param>
        /// <param name="ciPolicyEnabled">Flag to indicate if content indexing policy enabled or not</param>
        /// <returns>Returns the list of DC plans in xml</returns>
        public string GetEligibleDCPlans(int userId, int simPackageId, bool contentAnalyzerEnabled, bool entityPolicyEnabled, bool ciPolicyEnabled, ApiMsg.ContentIndexing_Target_App appType)
        {
            logger.DebugLvl("eDiscovery::GetEligibleDCPlans", 1, "Executing AppGetEligibleDCPlans..");

            string eligibleDCPlans = new dbEdiscovery().GetEligibleDCPlans(userId, simPackageId, contentAnalyzerEnabled, entityPolicyEnabled, ciPolicyEnabled, appType);
            // A null or empty plan list is treated as failure: the status becomes 500 and the
            // exception names the user and the request parameters.
            if (string.IsNullOrEmpty(eligibleDCPlans))
            {
                this.SetStatus(HttpStatusCode.InternalServerError);
                throw new Exception(string.Format("User {0} failed to fetch eligible DC plans for the params -[{1},{2},{3},{4},{5}]. Empty response", userId, simPackageId, contentAnalyzerEnabled, entityPolicyEnabled, ciPolicyEnabled, appType));
            }

            logger.DebugLvl("eDiscovery::GetEligibleDCPlans", 3, string.Format("XML Output for user {0} from AppGetEligibleDCPlans {1} - params -[{2},{3},{4},{5},{6}] ", userId, eligibleDCPlans, simPackageId, contentAnalyzerEnabled, entityPolicyEnabled, ciPolicyEnabled, appType));
            return eligibleDCPlans;
        }

        /// <summary>
        /// Calls NAS Content Indexing browse (for Edit policy)
        /// </summary>
        public string NASBrowse(string reqXml, int userId)
        {
            string respXml = string.Empty;
            string result = string.Empty;
            // Always sent as locale 0; unlike the other handler calls, no locale comes from the
            // caller.
            uint localeId = 0;
            int exitCode = 0;

            // Empty browse response, encoded and returned only when the handler call throws.
            NASMsg.NccMA_SubclientContentBrowseResp out_response = new NASMsg.NccMA_SubclientContentBrowseResp();
            try
            {
                logger.DebugLvl("eDiscovery::NASBrowse", 5, "Input request for NAS browse [{0}]", reqXml);
                // The exit code is logged but not checked. Whatever the handler leaves in reqXml
                // is returned, and respXml appears only in the log.
                exitCode = XMLHandler.HandleXMLReq((uint)userId, localeId,
                 0x377FBA89, ref reqXml, ref respXml);
                logger.DebugLvl("eDiscovery::NASBrowse", 5, string.Format("Response: [{0}], errorcode: [{1}], errorString: [{2}]", reqXml, exitCode, respXml));
                result = reqXml;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller receives the encoded empty
                // response instead of an error, and the status is left unchanged.
                logger.logException("eDiscovery::NASBrowse", ex);
                result = XMLHelper.encode(out_response);
            }
            return result;
        }

        /// <summary>
        /// Maps a handler error code to an HTTP status: 3 to 409 Conflict, 4 to 404 Not Found, 5 to
        /// 403 Forbidden and 7 to 400 Bad Request. Every other value, including 0, 1, 2, 6 and 8,
        /// falls to 500, so the initial OK is never returned.
        /// </summary>
        public static HttpStatusCode GetHttpErrorCodeFromExitCode(int exitCode)
        {
            // Overwritten by every branch of the switch, default included.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            switch (exitCode)
            {
                case 1:
                    statusCode = HttpStatusCode.InternalServerError;
                    break;
                case 2:
                    statusCode = HttpStatusCode.InternalServerError;
                    break;
                case 3:
                    statusCode = HttpStatusCode.Conflict;
                    break;
                case 4:
                    statusCode = HttpStatusCode.NotFound;
                    break;
                case 5:
                    statusCode = HttpStatusCode.Forbidden;
                    break;
                case 7:
                    statusCode = HttpStatusCode.BadRequest;
                    break;
                case 6:
                case 8:
                    statusCode = HttpStatusCode.InternalServerError;
                    break;
                default:
                    statusCode = HttpStatusCode.InternalServerError;
                    break;
            }
            return statusCode;
        }

    }
}
