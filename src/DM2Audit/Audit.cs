/*
 * Records audit entries for console actions such as logins and logouts, review-set holds and
 * exports, restores, ERM submissions, downloads, prints, tagging, annotations, legal holds, case
 * and case-definition changes, deletions and search-admin preference changes. Each public method
 * checks its inputs, usually resolves a user GUID to an id and name through
 * dmSecurity.GetUserInfo, and fills a DM2AuditOperation with an operation message id and
 * AuditParamDetails blocks of ordered strings. Each record built here goes through
 * dataBaseAuditResponse, which stamps the client id from getClientId, XML-encodes the operation
 * and inserts it through dmAudit. Search audits instead go to XMLAudit.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using com.pelvevel.biz.common.interfaces;
using static com.pelvevel.biz.common.utils;
using com.pelvevel.biz.legacy;
using CommonMsg;
using CvDM2UserBusiness.Util;
using CvEntitiesMsg;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using XmlManagedMsg;
using CVSearchReq = DM2ContentIndexingMsg.CVSearchReq;
using CheckCredentialReq = DM2ContentIndexingDataContract.CheckCredentialReq;
using DomainInfo = DM2ContentIndexingMsg.DomainInfo;
using SiteMode = DM2ContentIndexingDataContract.SiteMode;
using Tag = DM2ContentIndexingDataContract.Tag;

#endregion

namespace com.pelvevel.biz.DM2Audit
{
    public partial class Audit
    {
        /// <summary>
        /// Logger name used only by the exception log in CreateWebConsoleLoginAudit; every other
        /// method logs through the default logger.
        /// </summary>
        const string APPNAME = "WebServer";
        /// <summary>
        /// Evaluated once when an Audit object is created. At log level 5 or above the review-set
        /// methods also dump the encoded request when validation fails. An instance keeps the level
        /// it saw at construction, so a later level change affects only new instances.
        /// </summary>
        private bool VERBOSE = GlobalInitializer.getLogger().GetLogLevel() >= 5;

        /// <summary>
        /// Whitelist for searchAdminAudit: only preferences whose userPrefName equals a string in
        /// this set produce audit records. It holds the string form of
        /// EDMUserPreference.CS_DEFAULT_POLICY_ID. Auditing another preference means adding its
        /// name here. The set is static and shared by all instances, and nothing in this class
        /// modifies it.
        /// </summary>
        private static HashSet<string> SearchAdminAuditPreferences = new HashSet<string>() { EDMUserPreference.CS_DEFAULT_POLICY_ID.ToString() };

        /**
         * Create Audit when a user logins in
         * @param username
         * @param userId
         * @param deviceId
         * @param clientType
        */
        public void CreateWebConsoleLoginAudit(string username, int userId, string deviceId,
                DM2ClientType clientType, bool success)
        {
            // Any exception, whether from the skip check or from building the record, is logged
            // under the "WebServer" logger and not rethrown, so a failing audit does not break the
            // login flow that called it.
            try
            {
                // Needed only for the per-user skip check below; the actual insert creates its own
                // dmAudit inside dataBaseAuditResponse.
                dmAudit dmAudit = new DM2WebDB.dmAudit();
                // Three gates are checked in order. An empty username, a system user per
                // Utilities.IsSystemUser, or a user for whom skipAuditLoginAndLogout returns true
                // produces no record. CreateLogoutAudit checks the same skip flag. Because the
                // username check comes first, an empty name never reaches the database lookup.
                if (!string.IsNullOrEmpty(username) && !Utilities.IsSystemUser(username) && !dmAudit.skipAuditLoginAndLogout(userId))
                {
                    DM2AuditOperation auditOperation = new DM2AuditOperation
                    {
                        userId = userId,
                        paramList = new List<AuditParamDetails>()
                                          };

                    // A single param block carries three values in fixed order: username, device
                    // id, and client type name.
                    AuditParamDetails paramDetails = new AuditParamDetails
                    {
                        paramDatas = new List<string>()
                                            };

                    paramDetails.paramDatas.Add(username);
                    // createLoginAudit passes req.hostName here, so a missing hostname is stored
                    // as "Unknown" rather than leaving an empty slot in the record.
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        deviceId = "Unknown";
                    }
                    paramDetails.paramDatas.Add(deviceId);
                    // Stores the enum member name of the client type, not its numeric value.
                    paramDetails.paramDatas.Add(clientType.ToString());

                    // Both ids come from the same success flag and must stay paired. The param
                    // values are identical for success and failure, so only these two ids tell a
                    // failed login apart from a successful one in the record.
                    auditOperation.operationMsgId = success ? 3 : 2;
                    paramDetails.paramMsgId = success ? 1648 : 1647;
                    auditOperation.paramList.Add(paramDetails);
                    this.dataBaseAuditResponse(auditOperation);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger(APPNAME).logException("Audit::CreateWebConsoleLoginAudit", e);
            }
        }

        /**
         * Create Logout Audit
         * @param username
         * @param userId
         * @param sessionId
        */
        public void CreateLogoutAudit(string username, int userId, string sessionId)
        {
            // As in the login audit, any exception is logged and swallowed so logout can proceed.
            try
            {
                dmAudit dmAudit = new DM2WebDB.dmAudit();
                // Unlike the login audit, this also requires a positive userId. The
                // database-backed skip check runs last, so it is reached only after the cheap
                // argument checks pass.
                if (!string.IsNullOrEmpty(sessionId) && !string.IsNullOrEmpty(username) && userId > 0 && !dmAudit.skipAuditLoginAndLogout(userId))
                {
                    // userId is copied into the record here, before the session lookup below runs.
                    DM2AuditOperation auditOperation = new DM2AuditOperation();
                    auditOperation.userId = userId;
                    auditOperation.paramList = new List<AuditParamDetails>();
                    AuditParamDetails paramDetails = new AuditParamDetails();
                    paramDetails.paramDatas = new List<string>();
                    string remoteIP = string.Empty;
                    // Arguments go by ref, so whatever the session lookup leaves in username and
                    // remoteIP is what gets stored. auditOperation.userId was already copied
                    // above, so a userId changed by this call does not reach the record.
                    DM2WebDB.CommServ.QSDKSessionHelper.GetSessionInfo(sessionId, false, ref userId, ref username, ref remoteIP, "");
                    paramDetails.paramDatas.Add(username);
                    paramDetails.paramDatas.Add(remoteIP);
                    // Param values are the session's user name followed by its remote address.
                    auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_LOGOUT;
                    paramDetails.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_LOGOUT;
                    auditOperation.paramList.Add(paramDetails);
                    this.dataBaseAuditResponse(auditOperation);
                }
                else
                {
                    // Only the empty-session case gets its own message. Every other failed
                    // condition, including userId <= 0 or the skip flag, is logged with the
                    // username message.
                    if (string.IsNullOrEmpty(sessionId))
                    {
                        GlobalInitializer.getLogger().DebugLvl("Audit::CreateLogoutAudit", 1, "Logout Audit failed because sessionId is null or empty");
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("Audit::CreateLogoutAudit", 1, "Logout Audit failed because username is null or empty");
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::CreateLogoutAudit", e);
            }
        }

        /// <summary>
        /// Turns a credential check into a login audit. It builds the display name from the domain,
        /// resolves the numeric user id, and then delegates to CreateWebConsoleLoginAudit with a
        /// success flag read from the response's error list.
        /// </summary>
        public void createLoginAudit(CheckCredentialResp resp, CheckCredentialReq req)
        {
            try
            {
                // The response is checked before the request; either one missing logs and returns
                // without writing a record.
                if (resp == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::createLoginAudit", 1, "Audit failed because CheckCredentialResp is null");
                    return;
                }
                if (req == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::createLoginAudit", 1, "Audit failed because CheckCredentialReq is null");
                    return;
                }
                // Starts at 0 and becomes positive only through the user lookup below; the check
                // after the lookup depends on that.
                int userId = 0;
                // The domain lookup only decides the name format. A null result, such as an
                // unknown domain, falls through to the domain-qualified form.
                DomainInfo domainInfo = global::pelvevel.utils.WebUtilities.GetDomainItem(req.domain);
                string userName = (domainInfo != null && domainInfo.isCS) ? req.username :
                    (!string.IsNullOrEmpty(req.domain) ? req.domain + @"\" + req.username : req.username);
                string userGuid = resp.userGUID;
                // In CLOUD mode no lookup happens, so userId stays 0 and the check below returns
                // without auditing. Cloud-mode logins are not recorded by this method.
                if (req.mode != SiteMode.CLOUD)
                {
                    if (!string.IsNullOrEmpty(userGuid) || !string.IsNullOrEmpty(userName))
                    {
                        // GetUserInfo receives both GUID and name and can rewrite all three by
                        // ref. The resolved userName is what ends up in the audit.
                        DM2WebDB.dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName);
                    }
                }

                // Also reached when both GUID and name were empty, because the lookup is then
                // skipped entirely.
                if (userId <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::createLoginAudit", 1, "Could not fetch the details for user name :[{0}]", userName);
                    return;
                }
                // The login counts as successful when errList is null, empty, or its first entry
                // has errorCode 0; later entries are ignored. For example, error codes [0, 5]
                // count as success, while [5] counts as failure.
                CreateWebConsoleLoginAudit(userName, userId, req.hostName, req.clientType, resp.errList == null || resp.errList.Count == 0 || resp.errList[0].errorCode == 0);
                // Logged only at level 5, after the delegated call has returned.
                GlobalInitializer.getLogger().DebugLvl("Audit::createLoginAudit", 5, "Completed audit routine for user :[{0}]", userName);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::createLoginAudit", e);
            }
        }

        /**
         * Create Audit when user performs an Command operation
         * @param loggedInUser
         * @param operationType
         * @param commandName
        */
        public void commandAudit(UserEntity loggedInUser, OperationType operationType, string commandName)
        {
            // There is no try block in this method, so loggedInUser must be non-null. Exceptions
            // while building the record reach the caller, while insert failures are caught inside
            // dataBaseAuditResponse.
            int operationMsgId = 0;
            int paraMsgId = 0;

            switch (operationType)
            {
                case OperationType.ADD:
                    operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_COMMAND_ADD;
                    paraMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_COMMAND_ADDED;
                    break;
                case OperationType.DELETE:
                    operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_COMMAND_DELETE;
                    paraMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_COMMAND_DELETED;
                    break;
                case OperationType.VIEW:
                    operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_COMMAND_UPDATE;
                    paraMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_COMMAND_UPDATED;
                    break;
            }

            DM2AuditOperation auditOperation = new DM2AuditOperation();
            auditOperation.operationMsgId = operationMsgId;
            // Only the id is read from loggedInUser; the command name is the single param value.
            auditOperation.userId = loggedInUser.userId;

            AuditParamDetails paramDetail = new AuditParamDetails();
            paramDetail.paramMsgId = paraMsgId;
            paramDetail.paramDatas = new List<string>();
            paramDetail.paramDatas.Add(commandName);

            auditOperation.paramList = new List<AuditParamDetails>();
            auditOperation.paramList.Add(paramDetail);
            dataBaseAuditResponse(auditOperation);
        }

        /**
         * Create Audit when user preforms ReviewSet Operations
         * @param req
        */
        public void performReviewSetAudit(ContainerItemOpearationReq req, int skippedItems)
        {
            // The catch logs any failure, including a lookup or encoding error, and writes no
            // record.
            try
            {
                ContainerItemOpType operationType = req.operationType;
                int userId = 0;
                string userName = string.Empty;
                string userGuid = string.Empty;
                string contName = string.Empty;
                int numOfItems = 0;
                // Any of the four missing aborts the audit. resultItems must be present even
                // though only its count is read.
                if (req == null || req.container == null || req.userInfo == null || req.resultItems == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAudit", 1, "Invalid inputs. Could not procees further");
                    // The full request is encoded only at verbose level, so normal runs skip
                    // serializing it.
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAudit", 5, "Input : [{0}]", EncodeWrapper.Encode(req));
                    return;
                }

                // Only Hold and Request are audited; every other container operation type is
                // logged and skipped.
                if (operationType != ContainerItemOpType.Hold && operationType != ContainerItemOpType.Request)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAudit", 1, "Invalid operationType to proceed. OperationType : [{0}]", operationType.ToString());
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAudit", 5, "Input : [{0}]", EncodeWrapper.Encode(req));
                    return;
                }

                // The full container name is preferred, with the short name as fallback when the
                // full name is null or empty.
                contName = !string.IsNullOrEmpty(req.container.containerFullName) ? req.container.containerFullName : req.container.containerName;
                userGuid = !string.IsNullOrEmpty(req.userInfo.userGuid) ? req.userInfo.userGuid : string.Empty;
                // A failed lookup is only logged. The record is still written with whatever the
                // lookup left in userId and userName, which start as 0 and empty.
                if (!(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAudit", 1, "***Could not Fetch the user info details***");
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAudit", 5, "Input : [{0}]", EncodeWrapper.Encode(req));
                }

                // A null inner list counts as 0 items.
                if (req.resultItems != null && req.resultItems.resultItem != null)
                    numOfItems = req.resultItems.resultItem.Count;

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_REVIEW_SET_OPERATION; // ReviewSetOperation
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();

                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                // Param order is operation type name, user name, container name and item count,
                // with the skipped count as a fifth value for Hold.
                paramDetail.paramDatas.Add(operationType.ToString());
                paramDetail.paramDatas.Add(userName);
                paramDetail.paramDatas.Add(contName);
                paramDetail.paramDatas.Add(numOfItems.ToString());
                if (operationType == ContainerItemOpType.Request)
                {
                    paramDetail.paramMsgId = 654; // PARAM_MSGID_REVIEWSET_EXPORT_ALLORSELECTED
                }
                else
                {
                    paramDetail.paramMsgId = 784; // PARAM_MSGID_REVIEWSET_PLACEHOLD_ALLORSELECTED
                    // Hold records carry the caller-supplied skipped count; Request records have
                    // only four values.
                    paramDetail.paramDatas.Add(skippedItems.ToString());
                }
                auditOperation.paramList.Add(paramDetail);
                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::performReviewSetAudit", e);
            }
        }

        /// <summary>
        /// Create audit when user preforms ReviewSet Operations in bulk.
        /// </summary>
        /// <param name="req"></param>
        public void performReviewSetAuditBulk(ContainerItemOpearationReq req, long totalItemCount, long successItemCount)
        {
            try
            {
                // Same validation and layout as performReviewSetAudit, except that both counts
                // come from the caller rather than from the request.
                ContainerItemOpType operationType = req.operationType;
                if (req == null || req.container == null || req.userInfo == null || req.resultItems == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAuditBulk", 1, "Invalid inputs. Could not procees further");
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAuditBulk", 5, "Input : [{0}]", EncodeWrapper.Encode(req));
                    return;
                }
                // As in the single version, only Hold and Request proceed.
                if (operationType != ContainerItemOpType.Hold && operationType != ContainerItemOpType.Request)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAuditBulk", 1, "Invalid operationType to proceed. OperationType : [{0}]", operationType.ToString());
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAuditBulk", 5, "Input : [{0}]", EncodeWrapper.Encode(req));
                    return;
                }

                // Same preference as in the single version (full name first), written with the
                // condition inverted.
                string contName = string.IsNullOrEmpty(req.container.containerFullName) ? req.container.containerName : req.container.containerFullName;
                string userGuid = string.IsNullOrEmpty(req.userInfo.userGuid) ? string.Empty : req.userInfo.userGuid;
                string userName = string.Empty;
                int userId = 0;

                // A lookup failure is logged, and the record is still written with userId 0 unless
                // the lookup set it.
                if (!(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAuditBulk", 1, "***Could not Fetch the user info details***");
                    if (VERBOSE)
                        GlobalInitializer.getLogger().DebugLvl("Audit::performReviewSetAuditBulk", 5, "Input : [{0}]", EncodeWrapper.Encode(req));
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_REVIEW_SET_OPERATION; // ReviewSetOperation
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();

                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                paramDetail.paramDatas.Add(operationType.ToString());
                paramDetail.paramDatas.Add(userName);
                paramDetail.paramDatas.Add(contName);
                // The count is the caller's totalItemCount rather than a count of resultItems
                // entries.
                paramDetail.paramDatas.Add(totalItemCount.ToString());
                if (operationType == ContainerItemOpType.Request)
                {
                    paramDetail.paramMsgId = 654; // PARAM_MSGID_REVIEWSET_EXPORT_ALLORSELECTED
                }
                else
                {
                    paramDetail.paramMsgId = 784; // PARAM_MSGID_REVIEWSET_PLACEHOLD_ALLORSELECTED
                    // The skipped count is derived as total minus successes: totalItemCount 100
                    // with successItemCount 93 gives "7". The value is not clamped, so a success
                    // count above the total yields a negative number.
                    paramDetail.paramDatas.Add((totalItemCount - successItemCount).ToString());
                }
                auditOperation.paramList.Add(paramDetail);
                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::performReviewSetAuditBulk", e);
            }
        }

        /**
         * Create audit when user performs a Restore operation
         * @param userGuid
         * @param totalItems
         * @param restoreType
        */
        public void performRestoreAudit(string userGuid, long totalItems, int restoreType)
        {
            // Any exception is logged and swallowed; no record is written in that case.
            try
            {
                int userId = 0;
                string username = string.Empty;
                // An empty GUID short-circuits past the lookup. Either way a failure is only
                // logged, and the record goes out with userId 0 and an empty user name.
                if (string.IsNullOrEmpty(userGuid) || !(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref username) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::performRestoreAudit", 1, "Could not Fetch the user info details");
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                // All restore variants share this operation id; only the param id and the value
                // list differ.
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_RESTORE_PROCESS; //Restore
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                // A positive restoreType means a restore to a location: the location label becomes
                // the first value, followed by user name and item count. Zero or a negative value
                // uses param 655 with only user name and count.
                if (restoreType > 0)
                {
                    paramDetail.paramMsgId = 656; // PARAM_MSGID_RESTORE_TOLOCATION
                    string restoreToLocation = string.Empty;
                    // Only 1 to 5 and 13 to 15 have labels. Any other positive value, such as 6,
                    // still uses param 656 but stores an empty label.
                    switch (restoreType)
                    {
                        case 1:
                            restoreToLocation = "PST";
                            break;
                        case 2:
                            restoreToLocation = "Zip";
                            break;
                        case 3:
                            restoreToLocation = "NSF";
                            break;
                        case 4:
                            restoreToLocation = "Inbox";
                            break;
                        case 5:
                            restoreToLocation = "LH";
                            break;
                        // SHAREPOINT + FS PST
                        case 13:
                            restoreToLocation = "Export Files to Custom Location";
                            break;
                        case 14:
                            restoreToLocation = "Export Emails into PST at Custom Location";
                            break;
                        case 15:
                            restoreToLocation = "Export Sharepoint files to Custom Location";
                            break;
                    }
                    paramDetail.paramDatas.Add(restoreToLocation);
                }
                else
                {
                    paramDetail.paramMsgId = 655; // PARAM_MSGID_RESTORE
                }

                // For example, restoreType 2 with user "user1" and 40 items gives the values
                // ["Zip", "user1", "40"].
                paramDetail.paramDatas.Add(username);
                paramDetail.paramDatas.Add(totalItems.ToString());
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::performRestoreAudit", e);
            }
        }

        /**
         * Create audit when user marks items as Relevant. This request will be sent to RC and will be submitted to ERM
         * @param userGuid
         * @param totalItems
         * @param connectorName
         * @param rcURL
        */
        public void submitToERMAudit(string userGuid, int totalItems, string connectorName, string rcURL)
        {
            try
            {
                int userId = 0;
                string username = string.Empty;
                // Same lookup pattern as the restore audit: an unresolved user is logged, not
                // fatal.
                if (string.IsNullOrEmpty(userGuid) || !(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref username) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::submitToERMAudit", 1, "Could not Fetch the user info details");
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_ERM_SUBMIT; //Submit-to-ERM
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_ERM_SUBMIT; //PARAM_MSGID_SUBMIT_TO_ERM
                // Value order is user name, item count, connector name, RC URL. A null
                // connectorName or rcURL is added as a null entry.
                paramDetail.paramDatas.Add(username);
                paramDetail.paramDatas.Add(totalItems.ToString());
                paramDetail.paramDatas.Add(connectorName);
                paramDetail.paramDatas.Add(rcURL);
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::submitToERMAudit", e);
            }
        }

        /**
         * Create audit when user preforms a download operation like Open, SaveAs or Print
         * @param userGuid
         * @param type
         * @param fileSize
         * @param itemId
         * @param fileExt
         * @param url
         * 
        */
        public void downloadAudit(string userGuid, int type, long fileSize, string itemId, string fileExt, string url)
        {
            try
            {
                int userId = 0;
                string userName = string.Empty;
                // Only types 1, 2 and 3 are accepted; any other value returns before the user
                // lookup and writes nothing.
                if (type < 1 || type > 3)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::downloadAudit", 1, "Invalid type :[{0}]", type.ToString());
                    return;
                }
                // An unresolved user is logged, and the record is still written with userId 0.
                if (string.IsNullOrEmpty(userGuid) || !(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::downloadAudit", 1, "Could not Fetch the user info details");
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_DOWNLOAD_ITEM; //Download
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                // Type 3 stores only user name and URL; fileSize, itemId and fileExt are ignored.
                if (type == 3)
                {
                    paramDetail.paramMsgId = 660; //PARAM_MSGID_EXPORT_EMAIL_MESSAGE
                    paramDetail.paramDatas.Add(userName);
                    paramDetail.paramDatas.Add(url);
                }
                else
                {
                    if (type == 1)
                    {
                        paramDetail.paramMsgId = 658; //PARAM_MSGID_DOWNLOAD_NATIVEFORMAT
                        // Type 1 puts the upper-cased extension first, so "pdf" becomes "PDF" and
                        // the values are [ext, user, size, item id]. A null fileExt throws here;
                        // the outer catch logs it and no record is written.
                        paramDetail.paramDatas.Add(fileExt.ToUpper());
                    }
                    else if (type == 2)
                    {
                        // Type 2 has no extension slot, so its values are [user, size, item id].
                        paramDetail.paramMsgId = 659; //PARAM_MSGID_DOWNLOAD_DOCUMENT
                    }

                    paramDetail.paramDatas.Add(userName);
                    paramDetail.paramDatas.Add(fileSize.ToString());
                    paramDetail.paramDatas.Add(itemId);
                }

                auditOperation.paramList.Add(paramDetail);
                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::downloadAudit", e);
            }
        }


        /**
         * Create audit when user preforms an annotation operation on an item in the result set
         * @param userGuid
         * @param resultItemId
         * @param containerGuid
        */
        public void annotationAudit(string userGuid, string resultItemId, string containerGuid)
        {
            try
            {
                // resultItemId is the only required input; the user and container are optional and
                // fall back to empty strings.
                if (string.IsNullOrEmpty(resultItemId))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::annotationAudit", 1, "ResultItem Id is null");
                    return;
                }

                int userId = 0;
                string userName = string.Empty;
                if (string.IsNullOrEmpty(userGuid) || !(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::annotationAudit", 1, "Could not Fetch the user info details");
                }

                string containerName = string.Empty;
                if (!string.IsNullOrEmpty(containerGuid))
                {
                    // Inner try so that a failed container-name lookup only leaves containerName
                    // empty instead of dropping the whole audit.
                    try
                    {
                        containerName = new dmContainer().GetContainerName(containerGuid);
                    }
                    catch (Exception ex)
                    {
                        GlobalInitializer.getLogger().logException("Audit::annotationAudit", ex);
                    }
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_ANNOTATION; //Annotation
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_ANNOTATION; //PARAM_MSGID_ANNOTATION
                // Value order is user name, result item id, container name.
                paramDetail.paramDatas.Add(userName);
                paramDetail.paramDatas.Add(resultItemId);
                paramDetail.paramDatas.Add(containerName);
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::annotationAudit", e);
            }
        }


        /**
         * Create audit when user performs an Add to Legal hold or Remove from Legal hold operation.
         * @param userGuid User guid of the whom operation is performed.
         * @param userId User id of the whom operation is performed.
         * @param jobId Job id of the hold job which was performed.
        */
        public void legalHoldAudit(string userGuid, int userId, int jobId)
        {
            try
            {
                // jobId is checked first. Only the job id is stored, so the userName resolved
                // below never appears in the record.
                if (jobId <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::legalHoldAudit", 1, "Invalid job id");
                    return;
                }
                string userName = string.Empty;

                // A positive userId from the caller is used as is and no lookup happens. A
                // non-positive one triggers the GUID lookup, which can fill userId through ref.
                if (userId <= 0)
                {
                    if (string.IsNullOrEmpty(userGuid) || !(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                    {
                        GlobalInitializer.getLogger().DebugLvl("Audit::legalHoldAudit", 1, "Could not Fetch the user info details");
                    }
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_LEGALHOLD_ITEM; //Legal Hold
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_LEGALHOLD; //PARAM_MSGID_LEGAL_HOLD
                paramDetail.paramDatas.Add(jobId.ToString());
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::legalHoldAudit", e);
            }
        }


        /// <summary>
        /// Writes one record per tag save. It describes either a whole-container tagging, with the
        /// container name, or an item-level tagging, with the number of selected items.
        /// </summary>
        public void taggingAudit(SaveTagReq request, bool isSelectAll)
        {
            try
            {
                if (request == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::taggingAudit", 1, "SaveTagReq is null");
                    return;
                }
                // Only ADD and REMOVE pass; the operation type name becomes the first value.
                if (request.operationType != CommonDataContract.OperationType.ADD && request.operationType != CommonDataContract.OperationType.REMOVE)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::taggingAudit", 1, "INVALID Operation type : [{0}]", request.operationType.ToString());
                    return;
                }
                int count = 0;
                List<string> tagList = new List<string>();
                string userName = string.Empty;
                int userId = 0;
                string userGuid = request.userGuid;
                // An unresolved user is logged, and the record is still written with userId 0.
                if (string.IsNullOrEmpty(userGuid) || !(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::taggingAudit", 1, "Could not Fetch the user info details");
                }
                // Tags with null or empty names are dropped, so names "A", "" and "B" give "A,B".
                // A null tags list yields an empty string in the second slot.
                if (request.tags != null)
                {
                    foreach (Tag tag in request.tags)
                    {
                        if (!string.IsNullOrEmpty(tag.name))
                        {
                            tagList.Add(tag.name);
                        }
                    }
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_TAGGING;
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                paramDetail.paramDatas.Add(request.operationType.ToString());
                paramDetail.paramDatas.Add(string.Join(",", tagList.ToArray()));
                // Select-all stores the container name, or an empty string if it is missing, as
                // the third value. Otherwise the third value is the number of selected items, "0"
                // when none are given.
                if (isSelectAll)
                {
                    paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_TAGGING_ON_CONTAINER;
                    string contName = (request.container != null && !string.IsNullOrEmpty(request.container.containerName)) ? request.container.containerName : "" ;
                    paramDetail.paramDatas.Add(contName);
                }
                else
                {
                    if (request.items != null && request.items.resultItem != null && request.items.resultItem.Count > 0)
                    {
                        count = request.items.resultItem.Count;
                    }
                    paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_TAGGING_ITEM_OPERATION;
                    paramDetail.paramDatas.Add(Convert.ToString(count));
                }
                auditOperation.paramList.Add(paramDetail);
                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::taggingAudit", e);
            }
        }

        /**
         * Create audit for a download operation
         * @param userId
         * @param source
         * @param destination
         * @param filePath
        */
        public AppMsg.GenericResp auditDownloadReq(int userId, string source, string destination, string filePath)
        {
            // The response is always returned; its fields keep their defaults unless the catch
            // below sets them.
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            try
            {                
                // A non-positive user id returns the default response without writing a record.
                if (userId <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::auditDownloadReq", 1, "Invalid user id");
                    return resp;
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_WEB_DOWNLOAD_OPERATION; //DOWNLOAD
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();                
                paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DOWNLOAD_OPERATION; //PARAM_MSGID_DOWNLOAD                                                              
                // Value order is file path, source, destination.
                paramDetail.paramDatas.Add(filePath);
                paramDetail.paramDatas.Add(source);
                paramDetail.paramDatas.Add(destination);
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::auditDownloadReq", e);
                // Insert failures are caught inside dataBaseAuditResponse and do not reach this
                // catch, so this error code reflects only exceptions raised while building the
                // record.
                resp.errorCode = 1003;
                resp.errorMessage = e.Message;
            }

            return resp;
        }

        /// <summary>
        /// Serializes a search request to XML for an audit record with its four password fields
        /// blanked. It clears the fields in place on the caller's object, encodes it, and restores
        /// the fields in finally, so the caller gets its original values back even if encoding
        /// throws. Another reader of the same object during the call would see blank passwords.
        /// searchRequest must be non-null.
        /// </summary>
        protected string GetSearchReqForAudit(CVSearchReq searchRequest)
        {
            string searchRequestMsg = string.Empty;
            string userInfopassword = string.Empty;
            string dominoUserInfopassword = string.Empty;
            string userInfoServicePassword = string.Empty;
            string dominoUserInfoServicePassword = string.Empty;

            if (searchRequest.userInformation != null)
            {
                // Only non-empty values are saved and cleared. The saved copy also serves as the
                // restore flag, so a password that was empty stays empty afterwards.
                if (!string.IsNullOrEmpty(searchRequest.userInformation.password))
                {
                    userInfopassword = searchRequest.userInformation.password;
                    searchRequest.userInformation.password = string.Empty;
                }
                // domain is checked for null before its servicePassword is read; a null domain
                // leaves nothing to blank.
                if (searchRequest.userInformation.domain != null && !string.IsNullOrEmpty(searchRequest.userInformation.domain.servicePassword))
                {
                    userInfoServicePassword = searchRequest.userInformation.domain.servicePassword;
                    searchRequest.userInformation.domain.servicePassword = string.Empty;
                }
            }

            if (searchRequest.dominoUserInformation != null)
            {
                if (!string.IsNullOrEmpty(searchRequest.dominoUserInformation.password))
                {
                    dominoUserInfopassword = searchRequest.dominoUserInformation.password;
                    searchRequest.dominoUserInformation.password = string.Empty;
                }
                if (searchRequest.dominoUserInformation.domain != null && !string.IsNullOrEmpty(searchRequest.dominoUserInformation.domain.servicePassword))
                {
                    dominoUserInfoServicePassword = searchRequest.dominoUserInformation.domain.servicePassword;
                    searchRequest.dominoUserInformation.domain.servicePassword = string.Empty;
                }
            }

            // try/finally without a catch: an encoding exception still propagates to the caller,
            // but only after the passwords are put back. deleteAudit's catch logs it.
            try
            {
                searchRequestMsg = XMLEncoder.encode(searchRequest);
            }
            finally
            {
                if (searchRequest.userInformation != null)
                {
                    if (!string.IsNullOrEmpty(userInfopassword))
                    {
                        searchRequest.userInformation.password = userInfopassword;
                    }
                    // Restoration checks the domain again instead of assuming it. A saved value
                    // exists only if the domain was non-null when the password was captured.
                    if (!string.IsNullOrEmpty(userInfoServicePassword) && searchRequest.userInformation.domain != null)
                    {
                        searchRequest.userInformation.domain.servicePassword = userInfoServicePassword;
                    }
                }
                if (searchRequest.dominoUserInformation != null)
                {
                    if (!string.IsNullOrEmpty(dominoUserInfopassword))
                    {
                        searchRequest.dominoUserInformation.password = dominoUserInfopassword;
                    }
                    if (!string.IsNullOrEmpty(dominoUserInfoServicePassword) && searchRequest.dominoUserInformation.domain != null)
                    {
                        searchRequest.dominoUserInformation.domain.servicePassword = dominoUserInfoServicePassword;
                    }
                }
            }
            // Empty if encoding produced nothing; deleteAudit treats that as a reason to skip the
            // audit.
            return searchRequestMsg;
        }

        /// <summary>
        /// Resolves the numeric user id from the request's GUID and user name, either of which may
        /// be empty. It returns whatever GetUserInfo leaves in userId, which starts at 0. The
        /// lookup's boolean result is ignored, so callers must test for userId &lt;= 0.
        /// </summary>
        protected int GetUserIdFromSearchRquest(CVSearchReq searchRequest)
        {
            int userId = 0;
            string userName = string.Empty;
            string userGuid = string.Empty;
            if (searchRequest.userInformation != null)
            {
                if (!string.IsNullOrEmpty(searchRequest.userInformation.userGuid))
                {
                    userGuid = searchRequest.userInformation.userGuid;
                }
                if (!string.IsNullOrEmpty(searchRequest.userInformation.userName))
                {
                    userName = searchRequest.userInformation.userName;
                }
            }
            dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName);
            return userId;
        }

        /// <summary>
        /// Search auditing is handed to XMLAudit.ComplianceSearchAuditXML rather than
        /// dataBaseAuditResponse; this method only wraps that call with a catch and log.
        /// </summary>
        public void searchAudit(DM2ContentIndexingMsg.CVSearchReq searchRequest)
        {
            try
            {
                XMLAudit audit = new XMLAudit();
                audit.ComplianceSearchAuditXML(searchRequest);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::searchAudit", e);
            }
        }

        /// <summary>
        /// Records a compliance delete with the acting user's name, the deleted count, and the
        /// search request XML with its passwords blanked.
        /// </summary>
        public void deleteAudit(CVSearchReq searchRequest, long deletedItemCount)
        {
            try
            {
                if (searchRequest == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::deleteAudit", 2, "CVSearchReq is null.Cant perform Audit");
                    return;
                }
                string requestMsg = GetSearchReqForAudit(searchRequest);

                // An empty serialization aborts before any user lookup is made.
                if (string.IsNullOrEmpty(requestMsg))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::deleteAudit", 2, "Cant serialize search request. ");
                    return;
                }
                int userId = GetUserIdFromSearchRquest(searchRequest);
                // An unresolved user is only logged; the record is still written with userId 0.
                if (userId <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::deleteAudit", 1, "Could not Fetch the user info details");
                }

                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_COMPLIANCE_USER_DELETED_EMAILS;
                auditOperation.userId = userId;

                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();

                paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_COMPLIANCE_ADMINUSER_DELETED_EMAILS;
                // The user name is taken directly from the request, not from the lookup result,
                // and is null when userInformation is null.
                paramDetail.paramDatas.Add(searchRequest?.userInformation?.userName);
                paramDetail.paramDatas.Add(deletedItemCount.ToString());
                paramDetail.paramDatas.Add(requestMsg);

                // Logs only the first two values at level 1; the serialized request is left out of
                // this log line.
                GlobalInitializer.getLogger().DebugLvl("Audit::deleteAudit", 1, String.Format("Id: {0}, Params:{1} {2}", paramDetail.paramMsgId, paramDetail.paramDatas[0], paramDetail.paramDatas[1]));
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::deleteAudit", e);
            }

        }

        /// <summary>
        /// Records a case-definition create, update or delete using the caller's userId, with the
        /// definition name, the case name and the full request XML as values.
        /// </summary>
        public void v2CaseAudit(IdaMsg.CMDefinitionReq defReq, int userId)
        {
            try
            {
                if (defReq == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::v2CaseAudit", 2, "Input request ( CMDefinitionReq) is null.Auditing cannot be performed");
                    return;
                }
                // The whole request is encoded with XMLEncoder.encode; an empty result stops the
                // audit before the user id is checked.
                string requestMsg = XMLEncoder.encode(defReq);
                if (string.IsNullOrEmpty(requestMsg))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::v2CaseAudit", 2, "Failed to serialize input (CMDefinition) request. Auditing cannot be performed.");
                    return;
                }                
                // A non-positive userId is logged, and the record is still written with that id.
                if (userId <= 0)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::v2CaseAudit", 1, "Could not Fetch the user info details");
                }
                DM2AuditOperation auditOperation = new DM2AuditOperation { paramList = new List<AuditParamDetails>(), userId = userId };
                AuditParamDetails paramDetail = new AuditParamDetails { paramDatas = new List<string>() };
                
                // Modes 1, 2 and 3 select the create, update and delete ids respectively; any
                // other mode leaves both ids at their defaults.
                switch (defReq.mode)
                {
                    case 1:
                        {
                            auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_V2_CASE_DEFN_CREATE;
                            paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_V2_CASE_DEFN_CREATED;
                            break;
                        }
                    case 2:
                        {
                            auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_V2_CASE_DEFN_UPDATE;
                            paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_V2_CASE_DEFN_UPDATED;
                            break;
                        }
                    case 3:
                        {
                           auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_V2_CASE_DEFN_DELETE;
                           paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_V2_CASE_DEFN_DELETED;
                           break;
                        }                                                                              
                }
                // The null-conditional access means a null cmDef stores null for both names
                // instead of throwing. The serialized request is always the third value.
                paramDetail.paramDatas.Add(defReq.cmDef?.name);
                paramDetail.paramDatas.Add(defReq.cmDef?.caseName);
                paramDetail.paramDatas.Add(requestMsg);
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);

            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::v2CaseAudit", e);
            }            
        }

        /**
         * 
         * @param userGuid
         * @param fileName
         * @param printerName
         * @param statusCode
        */
        public void printAudit(string userGuid, string fileName, string printerName, PrintStatus statusCode)
        {
            try
            {
                // Both file name and printer name are required; the nested checks only decide
                // which message gets logged.
                if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(printerName))
                {
                    if (string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(printerName))
                    {
                        GlobalInitializer.getLogger().DebugLvl("Audit::printAudit", 1, "No file name and printer name is passed");
                    }
                    else if (string.IsNullOrEmpty(fileName))
                    {
                        GlobalInitializer.getLogger().DebugLvl("Audit::printAudit", 1, "No file name is passed");
                    }
                    else
                    {
                        GlobalInitializer.getLogger().DebugLvl("Audit::printAudit", 1, "No  printer name is passed");
                    }
                    return;
                }
                string userName = string.Empty;
                string printStatus = "Printing";
                int userId = 0;
                // Unlike most methods here, a failed user lookup returns without writing anything,
                // so every print record carries a resolved user.
                if (string.IsNullOrEmpty(userGuid) || !(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::printAudit", 1, "Could not Fetch the user info details");
                    return;
                }
                // Any status other than PrintStatus.SUCCESS is stored as failed, giving "Printing
                // Success" or "Printing Failed".
                if (statusCode == PrintStatus.SUCCESS)
                {
                    printStatus = printStatus + " Success";
                }
                else
                {
                    printStatus = printStatus + " Failed";
                }
                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_DM2_PRINTING; //print
                auditOperation.userId = userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_PRINTING; //  PARAM_MSGID_PRINT 
                // Value order is user name, status text, file name, printer name.
                paramDetail.paramDatas.Add(userName);
                paramDetail.paramDatas.Add(printStatus);
                paramDetail.paramDatas.Add(fileName);
                paramDetail.paramDatas.Add(printerName);
                auditOperation.paramList.Add(paramDetail);

                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::printAudit", e);
            }
        }

        /**
         * Create audit when user deletes emails
         * @param loggedInUser
         * @param selectedItemCount
         * @param deletedItemCount
         * @param clientNames
        */
        public void deleteEmailsOperationAudit(UserEntity loggedInUser, int selectedItemCount, int deletedItemCount, string clientNames)
        {
            try
            {
                // Shares its operation id with deleteAudit but uses a different param id, with
                // values selected count, deleted count, client names and user name. loggedInUser
                // must be non-null, or the catch logs the exception and no record is written.
                DM2AuditOperation auditOperation = new DM2AuditOperation();
                auditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_COMPLIANCE_USER_DELETED_EMAILS;
                auditOperation.userId = loggedInUser.userId;
                auditOperation.paramList = new List<AuditParamDetails>();
                AuditParamDetails paramDetail = new AuditParamDetails();
                paramDetail.paramDatas = new List<string>();
                paramDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_COMPLIANCE_EMAILS_DELETED;
                paramDetail.paramDatas.Add(selectedItemCount.ToString());
                paramDetail.paramDatas.Add(deletedItemCount.ToString());
                paramDetail.paramDatas.Add(clientNames);
                paramDetail.paramDatas.Add(loggedInUser.userName);
                auditOperation.paramList.Add(paramDetail);
                dataBaseAuditResponse(auditOperation);
            }
            catch (Exception e)
            {
                // Logged under the tag "Audit::auditDeleteEmailsOperation" rather than this
                // method's name, so search the logs for that string.
                GlobalInitializer.getLogger().logException("Audit::auditDeleteEmailsOperation", e);
            }
        }

        /**
         * 
         * @param loggedInUser
         * @param operationType
         * @param caseName
         * @param comments
        */
        public void caseAudit(UserEntity loggedInUser, OperationType operationType, string caseName, string comments, string previousCaseName = "")
        {
            // There is no try block here, so loggedInUser must be non-null. An EDIT can write two
            // records: a rename record first, then the update record.
            int operationMsgId = 0;
            int paraMsgId = 0;

            switch (operationType)
            {
                case OperationType.ADD:
                    operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_CASE_CREATE;
                    paraMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_CASE_CREATED;
                    break;
                case OperationType.EDIT:
                    operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_CASE_UPDATE;
                    paraMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_CASE_UPDATED;

                    //Create additional record in db if name of case is changed
                    if (!string.Equals(caseName, previousCaseName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The rename check ignores case, so "Alpha" to "alpha" writes no extra
                        // record, while "Alpha" to "Beta" writes one with values ["Alpha", "Beta",
                        // user]. Because previousCaseName defaults to "", an EDIT call without it
                        // writes a rename record for any non-empty caseName. This record is
                        // inserted before the update record built below.
                        DM2AuditOperation renameAuditOperation = new DM2AuditOperation();
                        renameAuditOperation.operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_CASE_NAME_CHANGE;
                        renameAuditOperation.userId = loggedInUser.userId;
                        renameAuditOperation.paramList = new List<AuditParamDetails>();
                        AuditParamDetails renameParamDetail = new AuditParamDetails();
                        renameParamDetail.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_CASE_RENAMED;
                        renameParamDetail.paramDatas = new List<string>();
                        renameParamDetail.paramDatas.Add(previousCaseName);
                        renameParamDetail.paramDatas.Add(caseName);
                        renameParamDetail.paramDatas.Add(loggedInUser.userName);
                        renameAuditOperation.paramList.Add(renameParamDetail);
                        dataBaseAuditResponse(renameAuditOperation);
                    }                    
                    break;
                case OperationType.CHANGE_DEFAULT:
                    // CHANGE_DEFAULT is recorded with the case-close ids.
                    operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_CASE_CLOSE;
                    paraMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_CASE_CLOSED;
                    break;
                case OperationType.DELETE:
                    operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_CASE_DELETE;
                    paraMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_CASE_DELETED;
                    break;
                case OperationType.VIEW:
                    break;
            }

            DM2AuditOperation auditOperation = new DM2AuditOperation();
            auditOperation.operationMsgId = operationMsgId;
            auditOperation.userId = loggedInUser.userId;
            AuditParamDetails paramDetail = new AuditParamDetails();
            paramDetail.paramMsgId = paraMsgId;
            paramDetail.paramDatas = new List<string>();
            paramDetail.paramDatas.Add(caseName);
            paramDetail.paramDatas.Add(loggedInUser.userName);
            // Create records get two values, case name and user name. Every other type appends the
            // comments as a third value, HTML-encoded by replaceHtmlTags.
            if (paraMsgId != AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_CASE_CREATED)
            {
                paramDetail.paramDatas.Add(replaceHtmlTags(comments));
            }
            auditOperation.paramList = new List<AuditParamDetails>();
            auditOperation.paramList.Add(paramDetail);
            dataBaseAuditResponse(auditOperation);
        }


        /// <summary>
        /// Looks up user names for the GUID keys of guidMap through dmSecurity.GetUserNames, in the
        /// order of the returned dictionary's values. It returns an empty list when the map is
        /// empty or the lookup returns nothing. guidMap must be non-null.
        /// </summary>
        public List<string> GetUserNames(Dictionary<string, int> guidMap)
        {
            List<string> publishedUserList = new List<string>();

            // An empty map skips the database call entirely.
            if (guidMap.Count > 0)
            {
                dmSecurity dmSecurity = new dmSecurity();
                Dictionary<string,string> pubUserMap = dmSecurity.GetUserNames(guidMap,true);

                if (pubUserMap != null && pubUserMap.Count > 0)
                {
                    publishedUserList = pubUserMap.Values.ToList();
                }
            }
            return publishedUserList;
        } 


        public void searchAdminAudit(GetAdminPrefOperReq adminPrefReq)
        {
            int operationMsgId = 0;            
            try
            {
                // A missing request or an empty preference list returns silently without logging.
                if (adminPrefReq == null || adminPrefReq.adminPrefList == null || adminPrefReq.adminPrefList.Count == 0)
                {
                    return;
                }

                OperationType operationType = adminPrefReq.operationType;
                // VIEW is recorded as a modification, the same as EDIT.
                switch (operationType)
                {
                    case OperationType.ADD:
                        operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_SEARCHADMIN_ADD_PREF;
                        break;
                    case OperationType.VIEW:
                    case OperationType.EDIT:
                        operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_SEARCHADMIN_MODIFY_PREF;
                        break;
                    case OperationType.DELETE:
                        operationMsgId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_DM2_SEARCHADMIN_DELETE_PREF;
                        break;
                }

                // Filter audits for only required preferences
                foreach (var adminPreference in adminPrefReq.adminPrefList.Where(item => SearchAdminAuditPreferences.Contains(item.userPrefName)))
                {
                    // Getting Modified By User Name and User Id
                    int userId = 0;
                    string userName = string.Empty;
                    // Each preference's modifiedBy GUID identifies the acting user. A failed
                    // lookup is logged, and the record still goes out with userId 0.
                    string userGuid = adminPreference.modifiedBy;
                    if (!(dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName) && userId > 0))
                    {
                        GlobalInitializer.getLogger().DebugLvl("Audit:searchAdminAudit", 1, "***Could not Fetch the user info details***");
                    }

                    // One record per matching preference, each with three param blocks: preference
                    // name, preference value, and target users.
                    DM2AuditOperation auditOperation = new DM2AuditOperation();
                    auditOperation.operationMsgId = operationMsgId;
                    auditOperation.userId = userId;

                    // Commonly used params for all operations
                    AuditParamDetails userPrefParam = new AuditParamDetails();
                    userPrefParam.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_SEARCHADMIN_PREF_NAME;
                    userPrefParam.paramDatas = new List<string>();
                    userPrefParam.paramDatas.Add(adminPreference.userPrefName);

                    // Message id for preference value which is common to read, update and insert
                    AuditParamDetails userPrefValueParam = new AuditParamDetails();
                    userPrefValueParam.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_SEARCHADMIN_PREF_VALUE;
                    userPrefValueParam.paramDatas = new List<string>();
                    userPrefValueParam.paramDatas.Add(adminPreference.userPrefValue);

                    AuditParamDetails usersIdorNameParam = new AuditParamDetails();
                    usersIdorNameParam.paramMsgId = AuditConstants.AUDIT_OPERATION_PARAM_ID.GUIAUDIT_PARAMS_DM2_SEARCHADMIN_PREF_TARGET;
                    usersIdorNameParam.paramDatas = new List<string>();

                    // GUIDs are put into a dictionary so duplicates collapse into one lookup
                    // entry. The resolved names are joined with ";", so two users give
                    // "name1;name2". Without target users the third block is sent with an empty
                    // value list.
                    if (adminPreference.userInfoList != null && adminPreference.userInfoList.Count > 0)
                    {
                        var map = new Dictionary<string, int>();
                        foreach (var x in adminPreference.userInfoList)
                        {
                            map[x.userGuid] = 0;
                        }
                        var userNames = GetUserNames(map);
                        usersIdorNameParam.paramDatas.Add(String.Join(";",userNames));
                    }

                    auditOperation.paramList = new List<AuditParamDetails>();
                    auditOperation.paramList.Add(userPrefParam); //Preference name goes in param message for all operations
                    auditOperation.paramList.Add(userPrefValueParam);
                    auditOperation.paramList.Add(usersIdorNameParam);

                    // Each preference is inserted separately, so a failure on one is logged by
                    // dataBaseAuditResponse and the loop continues with the next.
                    dataBaseAuditResponse(auditOperation);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit:searchAdminAudit", e);
            }
        }

        private String replaceHtmlTags(String input)
        {
            // Null comments become an empty string, so the case record still gets its third value.
            if (input == null)
            {
                return string.Empty;
            }
            // Encodes rather than strips, so "<b>" is stored as "&lt;b&gt;".
            return HttpUtility.HtmlEncode(input);
        }

        /// <summary>
        /// The overload every audit method in this class calls. Entity type and id of 0 send the
        /// record down the plain Insert path.
        /// </summary>
        protected void dataBaseAuditResponse(DM2AuditOperation auditOperation)
        {
            dataBaseAuditResponse(auditOperation, 0, 0);
        }

        /// <summary>
        /// Central write path: it stamps the record with the client id, XML-encodes it and inserts
        /// it. Exceptions are caught and logged here, so a failed insert does not interrupt the
        /// calling audit method.
        /// </summary>
        protected void dataBaseAuditResponse(DM2AuditOperation auditOperation, int entityType, int entityId)
        {
            try
            {
                if (auditOperation == null)
                {
                    GlobalInitializer.getLogger().DebugLvl("Audit::dataBaseAuditResponse", 1, " DM2AuditOperation is null");
                    return;
                }
                // The client id is filled in here, so callers never set it; it is 0 when the host
                // cannot be resolved.
                auditOperation.clientId = getClientId();
                String auditOperationRequest = XMLHelper.encode(auditOperation);
                // InsertEDiscovery runs only when entityType and entityId are both positive;
                // otherwise the plain Insert is used. The returned status string is only logged,
                // at level 4.
                String auditStatus = entityType > 0 && entityId > 0 ? new DM2WebDB.dmAudit().InsertEDiscovery(auditOperationRequest, entityType, entityId) : new DM2WebDB.dmAudit().Insert(auditOperationRequest);
                GlobalInitializer.getLogger().DebugLvl("Audit::dataBaseAuditResponse", 4, "Audit response : [{0}]", auditStatus);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Audit::dataBaseAuditResponse", e);
            }
        }

        /// <summary>
        /// Resolves the numeric client id of the host writing the audit. Inside a web context it
        /// uses the web server's host name, otherwise the CommServ host name from configuration,
        /// and looks either up through dmClient.GetClient. It returns 0 for an empty host name or
        /// any exception.
        /// </summary>
        private int getClientId()
        {
            const string functionName = "Audit:getClientId";
            int clientId = 0;
            try
            {
                string hostName = string.Empty;

                if (Utilities.isWebContext())
                {
                    hostName = global::pelvevel.utils.WebUtilities.getWebServerHostName();
                }
                else 
                {
                    hostName = dmConf.getCommServHostName();
                }

                // An empty host name skips the client lookup, leaving clientId at 0.
                if (!string.IsNullOrEmpty(hostName))
                {
                    // GetClient takes both arguments by ref; clientId stays 0 unless the lookup
                    // sets it.
                    new dmClient().GetClient(ref hostName, ref clientId);
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(functionName, e);
            }

            return clientId;
        }
    }
}
