/*
 * Records eDiscovery operations in the audit store and reads them back as per-operation summaries.
 * Audit turns an operation type into an audit message id. It then checks the inputs and writes a
 * copy of the parameter list on a background task, so callers never wait for or see the write.
 * GetAuditInfo groups audit rows by operation id and builds one detail object for each group. It
 * reports 0 on success, 1001 when no rows are found, and 1003 on an exception.
 */
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using com.pelvevel.biz.common;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using WebReportMsg;

namespace com.pelvevel.biz.DM2Audit
{
    public class EDiscoveryAudit : Audit
    {
        /// <summary>
        /// Values are numbered from 1 (Create) to 5 (Execute). Audit maps only Create, Configure,
        /// Update and Delete to message ids.
        /// </summary>
        public enum EDiscoveryOperationType
        {
            Create = 1,
            Configure,
            Update,
            Delete,
            Execute
        }
        /// <summary>
        /// The new keyword hides the base class's Audit method with this typed overload. Execute
        /// and any other unmapped value leave AuditMessageId at 0, so nothing is written and only a
        /// log line is recorded.
        /// </summary>
        public new void Audit(int userId, List<AuditParamDetails> messageLst, int entityType, int entityId, EDiscoveryOperationType type)
        {
            string function = "EDiscoveryAudit:Audit";
            int AuditMessageId = 0;
            LogUtil.getLogger().DebugLvl(function, 10, "Receive audit request for entityType : [{0}], entityId : [{1}], operationtype : [{2}]",
                entityType, entityId, type.ToString());
            switch (type)
            {
                case EDiscoveryOperationType.Create: AuditMessageId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_EDISCOVERY_CREATE; break;
                case EDiscoveryOperationType.Configure: AuditMessageId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_EDISCOVERY_CONFIGURE; break;
                case EDiscoveryOperationType.Update: AuditMessageId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_EDISCOVERY_UPDATE; break;
                case EDiscoveryOperationType.Delete: AuditMessageId = AuditConstants.AUDIT_OPERATION_MESSAGE_ID.GUIAUDIT_OPS_EDISCOVERY_DELETE; break;
                default:
                    LogUtil.getLogger().DebugLvl(function, 10, "Undefined EDiscoveryOperationType received : [{0}]. No audit will be executed", type.ToString());
                    break;
            }
            if (AuditMessageId > 0)
            {
                LogUtil.getLogger().DebugLvl(function, 10, "EDiscoveryOperationType: [{0}] received. AuditMessageId: [{1}]", type.ToString(), AuditMessageId);
                auditBase(userId, messageLst, AuditMessageId, entityType, entityId);

            }
            else
            {
                LogUtil.getLogger().DebugLvl(function, 10, "EDiscoveryOperationType: [{0}] received. Invalid AuditMessageid: [{1}]. No audit gets executed", type.ToString(), AuditMessageId);
            }
        }

        /// <summary>
        /// Each distinct opId in the returned table becomes one EntityAuditDetail. Any failure,
        /// including a null value read through Field&lt;int&gt;, is reported as error 1003 with the
        /// exception message.
        /// </summary>
        public GetEntityAuditDetailResp GetAuditInfo(int playbackLevel, int entityType, int entityId)
        {
            string function = "EDiscoveryAudit:GetAuditInfo";

            GetEntityAuditDetailResp resp = new GetEntityAuditDetailResp();
            resp.status = new GenericResp();
            resp.status.errorCode = 0;
            
            try
            {
                LogUtil.getLogger().DebugLvl(function, 10, "Received request to get audit info: entityType : [{0}], entityId : [{1}], playbackLevel : [{2}]", entityType, entityId, playbackLevel);

                dmAudit AuditBase = new dmAudit();
                DataTable auditInfo = AuditBase.GetAudit(playbackLevel, entityType, entityId);
                if (auditInfo == null || auditInfo.Rows == null || auditInfo.Rows.Count == 0)
                {
                    resp.status.errorCode = 1001;
                    resp.status.errorMessage = "No audit information found for this entity";
                }
                else
                {
                    // For example, rows with opId 7 and opId 9 produce two details, one built from
                    // each opId's rows.
                    resp.auditDetail = auditInfo.AsEnumerable()
                                        .GroupBy(table => table.Field<int>("opId"))
                                        .Select(opIdGroup => PopulateEntityDetails(opIdGroup)).ToList();
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(function, ex);
                resp.status.errorCode = 1003;
                resp.status.errorMessage = string.Format("Unknown error. {0}", ex.Message);
            }
            return resp;
        }

        /// <summary>
        /// The row with paramId 0 gives the header: operation text, playback level, server time and
        /// user name. The remaining rows, sorted by paramId, become messageDetail. If a group has
        /// no paramId 0 row, the method returns null and that null is added to the response list.
        /// </summary>
        private EntityAuditDetail PopulateEntityDetails(IGrouping<int, DataRow> group)
        {
            EntityAuditDetail entityDetail = group
                                            .AsEnumerable()
                                            .Where(item => item.Field<int>("paramId") == 0)
                                            .Select(item => new EntityAuditDetail()
                                            {
                                                operation = item.Field<string>("messageText")
                                                            .Replace("EDiscovery", string.Empty),
                                                playbackLevel = GetPlayBackLevel(item.Field<int>("auditLevel")),
                                                time = item.Field<int>("timeServer"),
                                                userName = dmSecurity.getUserNameFromUserId(item.Field<int>("userId"))
                                            }).FirstOrDefault();
            if(entityDetail != null)
            {
                // For example, rows with paramId 3 then 1 produce their message texts in the order
                // paramId 1, then 3.
                entityDetail.messageDetail = group
                                            .AsEnumerable()
                                            .Where(item => item.Field<int>("paramId") != 0)
                                            .OrderBy(item => item.Field<int>("paramId"))
                                            .Select(item => item.Field<string>("messageText"))
                                            .ToList();
            }
            return entityDetail;
        }

        /// <summary>
        /// Writes only when the user, message id, entity type and entity id are all positive and
        /// the list has at least one entry. Otherwise it just logs the inputs.
        /// </summary>
        private void auditBase(int userId, List<AuditParamDetails> messageLst, int auditMessageId, int entityType, int entityId)
        {

            if (userId > 0 && auditMessageId > 0 && messageLst != null && messageLst.Count > 0 && entityType > 0 && entityId > 0)
            {
                // The list is copied before the task starts, so changes the caller makes
                // afterwards do not affect what gets written.
                var copiedList = new List<AuditParamDetails>(messageLst);
                // The task is not awaited. Exceptions inside it are caught and logged and never
                // reach the caller.
                Task.Run(() =>
                {
                    string function = "DCubeAudit:auditCreate";
                    LogUtil.getLogger().DebugLvl(function, 10, "Request for EDiscovery Audit info. UserId: [{0}], AuditMessageId: [{1}], MessageList: [{2}], EntityType: [{3}], EntiTyId: [{4}]",
                        userId, auditMessageId, messageLst == null ? "null list" : messageLst.Count.ToString(), entityType, entityId);

                    try
                    {
                        DM2AuditOperation dm2AuditOperation = new DM2AuditOperation()
                        {
                            operationMsgId = auditMessageId,
                            userId = userId,
                            paramList = copiedList
                        };
                        dataBaseAuditResponse(dm2AuditOperation, entityType, entityId);
                    }
                    catch (Exception ex)
                    {
                        LogUtil.getLogger().logException(function, ex);
                    }
                });
            }
            else
            {
                string function = "DCubeAudit:auditCreate";
                LogUtil.getLogger().DebugLvl(function, 10, "Invalid input for EDiscovery Audit info. UserId: [{0}], AuditMessageId: [{1}], MessageList: [{2}], EntityType: [{3}], EntiTyId: [{4}]",
                    userId, auditMessageId, messageLst == null ? "null list" : messageLst.Count.ToString(), entityType, entityId);
            }
        }

        /// <summary>
        /// Maps levels 1 to 4 to EMAIL, EVENTLOG, SYSTEM and DEFAULT. Any other value, such as 0 or
        /// 5, is logged and treated as DEFAULT.
        /// </summary>
        private string GetPlayBackLevel(int level)
        {
            string playBackLevel = string.Empty;
            switch (level)
            {
                case 1: playBackLevel = PlayBackLevel.EMAIL.ToString();  break;
                case 2: playBackLevel = PlayBackLevel.EVENTLOG.ToString();  break;
                case 3: playBackLevel = PlayBackLevel.SYSTEM.ToString();  break;
                case 4: playBackLevel = PlayBackLevel.DEFAULT.ToString();  break;
                default:
                    LogUtil.getLogger().DebugLvl("EDiscoveryAudit:GetPlayBackLevel", 10, "Received undefined level: [{0}]. Default value will be: [{1}]",
                        level, PlayBackLevel.DEFAULT);
                    playBackLevel = PlayBackLevel.DEFAULT.ToString();
                    break;
            }
            return playBackLevel;
        }
    }
}
