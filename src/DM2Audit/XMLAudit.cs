/*
 * Builds audit records for index deletions, compliance searches and case create, modify and
 * delete, and sends each one as XML to a handler. Each public entry point checks its input and
 * resolves a user ID or operation code. It then wraps any values in typed arguments via
 * GetAuditParam, keyed by message code. SendAuditRequest encodes the old and new request objects
 * to XML, packs them with the arguments into a SetAuditRequest, and calls the handler, treating a
 * non-empty response as failure. Each public method catches and logs exceptions instead of passing
 * them on.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.DM2Audit;
using ApiMsg;
using AppMsg;
using XmlManagedMsg;
using DM2WebDB;
using CVSearchReq = DM2ContentIndexingMsg.CVSearchReq;
using CVIndexOperationReq = DM2ContentIndexingMsg.CVIndexOperationReq;

namespace com.pelvevel.biz.DM2Audit
{
    /// <summary>
    /// This class provides auditing to log the Instant [Compliance] Search, Deletion and Case operation's.
    /// This class uses XMLBased Auditing
    /// </summary>
    public class XMLAudit : Audit
    {
        #region Private Constants

        /// <summary>
        /// Type codes stored in each audit argument's type field; GetAuditParam fills a value only
        /// for EA_LONGLONG, EA_ULONGLONG and EA_STRING.
        /// </summary>
        private const int EA_CHAR = 1;
        private const int EA_UCHAR = 2;
        private const int EA_SHORT = 3;
        private const int EA_USHORT = 4;
        private const int EA_INT = 5;
        private const int EA_UINT = 6;
        private const int EA_LONG = 7;
        private const int EA_ULONG = 8;
        private const int EA_LONGLONG = 9;
        private const int EA_ULONGLONG = 10;
        private const int EA_STRING = 11;
        private const int EA_WSTRING = 12;
        private const int EA_XML = 13;

        #endregion Private Constants

        #region Deletion Auditing

        /// <summary>
        /// Collect deletion audit information and calls auditing interface
        /// </summary>
        /// <param name="indexOpRequest"></param>
        /// <param name="deletedItemCount"></param>
        public void DeleteAuditXML(CVIndexOperationReq indexOpRequest, long deletedItemCount)
        {
            // Errors from serialization or from the handler call are caught below and logged, so a
            // failed audit does not reach the caller.
            try
            {
                // The search request is needed both to look up the user and for the user check
                // that follows, so a missing one ends the audit before anything is sent.
                if (indexOpRequest == null || indexOpRequest?.searchReq == null)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("XMLAudit::deleteAudit", 1, "Input ( IndexOperationRequest or CVSearchReq) is null. Auditing cannot be performed");
                    return;
                }

                // Below, deletedItemCount becomes a single EA_ULONGLONG argument under
                // SEARCH_NUM_ITEM_DELETED, and the whole operation request is audited as the new
                // object with no old object.
                int userId = this.GetUserIdFromSearchRquest(indexOpRequest.searchReq);
                // A non-positive ID only produces a log line; it is still passed through to
                // SendAuditRequest, where it is cast to an unsigned value for the handler.
                if (userId <= 0)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("XMLAudit::deleteAudit", 1, "Could not Fetch the user info details");
                    //Proceed call auditing even if Userid is 0 -- to handle user delete case, so dont do return here
                }

                //Number Of Deleted Items
                List <AuditArgumentInfoXML> numberOfDeletedItems = new List<AuditArgumentInfoXML>
                 {
                     this.GetAuditParam<long>(XMLAudit.EA_ULONGLONG, deletedItemCount)
                 };

                //Audit Parameters
                Dictionary<int, List<AuditArgumentInfoXML>> parameters = new Dictionary<int, List<AuditArgumentInfoXML>>
                 {
                    {(int)DM2Audit.Constants.AuditMsgCodes.SEARCH_NUM_ITEM_DELETED, numberOfDeletedItems }
                 };

                //call auditing interface
                SendAuditRequest((int)Audit.Constants.AuditOperations.AUD_DM2_DELETE_OP, userId, 0, null, indexOpRequest, parameters);
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("XMLAudit::deleteAudit", ex);
            }

            return;
        }

        #endregion Deletion Auditing

        #region Search Auditing

        /// <summary>
        /// Audit Compliance Searches for xmlbased options
        /// </summary>
        /// <param name="searchReq"></param>
        public void ComplianceSearchAuditXML(CVSearchReq searchReq)
        {
            try
            {
                // With a null request SendAuditRequest would have neither old nor new XML to send,
                // so the audit stops here instead.
                if (searchReq == null)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("XMLAudit::ComplianceSearchAuditXML", 1, "Input (CVSearchReq) is null. Auditing cannot be performed");
                    return;
                }

                // This audit carries no extra arguments: the parameter dictionary is null, so only
                // the serialized search request reaches the handler as the new XML.
                int userId = this.GetUserIdFromSearchRquest(searchReq);
                if (userId <= 0)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("XMLAudit::ComplianceSearchAuditXML", 1, "Could not Fetch the user info details");
                    //Proceed call auditing even if Userid is 0 -- to handle user delete case, so dont do return here
                }

                //call auditing interface
                SendAuditRequest((int)Audit.Constants.AuditOperations.AUD_DM2_COMPLIANCE_SEARCH_OP, userId, 0, null, searchReq, null);
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("XMLAudit::ComplianceSearchAuditXML", ex);
            }

            return;
        }

        #endregion Search Auditing

        #region Case Auditing

        /// <summary>
        /// Audit Case Operations ..Creation etc
        /// </summary>
        /// <param name="opType"></param>
        /// <param name="oldReq"></param>
        /// <param name="newReq"></param>
        public void CaseAuditXML(IdaMsg.CMDefinitionOpType opType, IdaMsg.CMDefinitionEntity oldReq, IdaMsg.CMDefinitionEntity newReq, int userId)
        {
            try
            {
                // Only create, modify and delete map to an operation code; any other type returns
                // -1 and leaves without sending or logging anything.
                int caseOp = GetCaseOperationId(opType);
                if (caseOp == -1)
                    return; //no need to log this as this is already taken care in CMDefinitionAudit

                // Either entity alone is enough, since SendAuditRequest needs just one side that
                // serializes to non-empty XML.
                if (oldReq == null  &&  newReq == null)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("XMLAudit::deleteAudit", 1, "Both Inputs ( CMDefinitionReq) are null. Auditing cannot be performed");
                    return;
                }

                //Audit Parameters
                List<AuditArgumentInfoXML> auditParams = new List<AuditArgumentInfoXML>
                 {

                     this.GetAuditParam<string>(XMLAudit.EA_STRING, (newReq?.name  ?? oldReq?.name ?? string.Empty)),
                 };
                // Both argument lists take their value from the new entity first, then the old
                // one, then an empty string. For a modify that renames X to Y, the audit therefore
                // records Y, while both full entities go out as old and new XML.
                List<AuditArgumentInfoXML> caseNameParams = new List<AuditArgumentInfoXML>
                 {

                     this.GetAuditParam<string>(XMLAudit.EA_STRING, (newReq?.caseName  ?? oldReq?.caseName ?? string.Empty)),
                 };

                // The two lists go under separate message codes: the entity's name under
                // SEARCH_CASENAME and its caseName under SEARCH_CASE_CASENAME.
                Dictionary<int, List<AuditArgumentInfoXML>> parameters = new Dictionary<int, List<AuditArgumentInfoXML>>
                 {
                    {(int)DM2Audit.Constants.AuditMsgCodes.SEARCH_CASENAME, auditParams },
                    {(int)DM2Audit.Constants.AuditMsgCodes.SEARCH_CASE_CASENAME, caseNameParams }
                 };

                // Unlike the search and deletion paths, the user ID is used exactly as the caller
                // passed it, without lookup or check.
                SendAuditRequest(caseOp, userId, 0, oldReq, newReq, parameters);
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("XMLAudit::deleteAudit", ex);
            }

            return;
        }

        /// <summary>
        /// Maps a case op type to its audit operation code; the -1 default tells CaseAuditXML to
        /// skip auditing.
        /// </summary>
        protected int GetCaseOperationId(IdaMsg.CMDefinitionOpType opType)
        {
            int caseOp = -1;

            switch (opType)
            {
                case IdaMsg.CMDefinitionOpType.CMS_CR:   //create a case
                    {
                        caseOp = (int)Audit.Constants.AuditOperations.AUD_DM2_CASE_CREATE;
                    }
                    break;

                case IdaMsg.CMDefinitionOpType.CMS_MODN:    //modify existing case
                    {
                        caseOp = (int)Audit.Constants.AuditOperations.AUD_DM2_CASE_MODIFY;
                    }
                    break;

                case IdaMsg.CMDefinitionOpType.CMS_DEL:     //delete existing case
                    {
                        caseOp = (int)Audit.Constants.AuditOperations.AUD_DM2_CASE_DELETE;
                    }
                    break;
                // Any other op type leaves caseOp at -1.
                default:
                    break;
            }

            return caseOp;
        }

        #endregion Case Auditing

        #region Audit Common Methods

        /// <summary>
        /// Collect Audit paramaters to audit
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected AuditArgumentInfoXML GetAuditParam<T>(int type, T value)
        {
            // The type code is always stored, but a value slot is filled only for the cases below.
            // For example, EA_ULONGLONG with 42L sets longlongArg to 42, while EA_INT returns an
            // argument that carries only its type.
            AuditArgumentInfoXML parm = new AuditArgumentInfoXML() { type = type };
            switch (type)
            {
                case XMLAudit.EA_LONGLONG:
                case XMLAudit.EA_ULONGLONG:
                    // Convert.ToInt64 throws OverflowException for a ulong above long.MaxValue;
                    // the exception propagates to the calling method's catch.
                    parm.longlongArg = Convert.ToInt64(value);
                    break;

                case XMLAudit.EA_STRING:
                    // value.ToString() needs a non-null value; CaseAuditXML guarantees this by
                    // falling back to string.Empty.
                    parm.stringArg = value.ToString();
                    break;

                default:
                    //not supported
                    break;
            }

            return parm;
        }

        /// <summary>
        /// SendAuditRequest to XML Handler through CsharpApiWrapper
        /// </summary>
        /// <param name="opId"></param> operation ID to be audited
        /// <param name="userId"></param>
        /// <param name="localeId"></param>
        /// <param name="oldReq"></param>
        /// <param name="newReq"></param>
        /// <param name="parameters"></param> -- list of arguments - pairs e.g [msg code -- argument ]
        /// <returns></returns> -- true/false
        protected bool SendAuditRequest(int opId, int userId, int localeId, object oldReq, object newReq, Dictionary<int, List<AuditArgumentInfoXML>> parameters)
        {
            // Returns true unless neither side serializes, the handler writes a non-empty
            // response, or any exception occurs; the callers in this class ignore the result.
            bool result = true;
            try
            {
                //convert old and new request into xml string..
                string oldXml = (oldReq == null ? null : XMLEncoder.encode(oldReq).ToString().Replace(System.Environment.NewLine, string.Empty));
                // Environment.NewLine sequences are removed from each encoded object before it is
                // placed in the request, so each side is a single-line XML string or null.
                string newXml = (newReq == null ? null : XMLEncoder.encode(newReq).ToString().Replace(System.Environment.NewLine, string.Empty));
                // At least one side must yield non-empty XML. Otherwise the exception thrown here
                // is caught below, logged, and the method returns false.
                if (string.IsNullOrEmpty(oldXml) && string.IsNullOrEmpty(newXml))
                {
                    throw new Exception("Both old and new XML request objects are null or cannot be serialized. Auditing cannot be performed");
                }

                //create input object for HandleAuditRequest
                ApiMsg.SetAuditRequest reqObject = new SetAuditRequest()
                {
                    operationId = opId,
                    userId = userId,
                    oldXml = oldXml,
                    newXml = newXml,
                    auditXml = new AppMsg.AuditEvMessageContainerListXML() { guiParam = new List<AppMsg.AuditEvMessageContainerXML>() },
                };

                //populate the audit parameters so the audited event can be created at the consuming side.
                if (parameters != null)
                {
                    // Each dictionary entry becomes one standard message container, with the key
                    // as message ID and its argument list attached unchanged, giving one container
                    // per message code.
                    foreach (KeyValuePair<int, List<AuditArgumentInfoXML>> each in parameters)
                    {
                        reqObject.auditXml.guiParam.Add(new AppMsg.AuditEvMessageContainerXML()
                        {
                            nMessageID = each.Key,
                            msgType = (int)AppMsg.EvMessageMsgTypeXML.standard,
                            msgEntities = new AppMsg.EvMessageEntitiesXML(),
                            ai = each.Value
                        });
                    }
                }
#pragma warning disable IDE0067
                //convert object to XML string to pass to csApiWrapper.HandlerXML
                XMLEncoder encoder = new XMLEncoder();
#pragma warning restore IDE0067    
                // The whole request, including the embedded old and new XML strings and the
                // message containers, is encoded as one XML string for the handler.
                string xmlRequest = encoder.encodeObject(reqObject);
                // The handler writes into xmlResp by reference; any non-empty value afterwards is
                // treated as an error.
                string xmlResp = string.Empty;

                //CallXMLHandle call
                DM2WebLib.Utils.LogUtil.LogXMLObject("XMLAudit::SendAuditRequest", "Sending Audit request to XML Handler : ", reqObject);
                // userId and localeId are cast to uint without a range check, so a user ID of -1
                // reaches the handler as 4294967295.
                DM2WebDB.CommServ.XMLHandler.HandleXMLReq((uint)userId, (uint)localeId, (uint) UniversalApisRegistry.HandleAuditRequest, ref xmlRequest, ref xmlResp);

                //check respnse
                if (!string.IsNullOrEmpty(xmlResp))
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("XMLAudit::SendAuditRequest", 2, "Sending Audit request to XML Handler fails with error [" + xmlResp + "]: Response: [" + xmlRequest + "] ");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("XMLAudit::SendAuditRequest", ex);
                result = false;
            }

            return result;
        }

        #endregion Audit Common Methods
    }
}
