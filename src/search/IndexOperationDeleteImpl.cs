/*
 * Specializes the index operation for deletion. The user is limited to subclients where they hold
 * the data-deletion permission in the allowed state, a queued job is tagged as a DELETE operation,
 * and an audit record is written when rows were updated. The base PerformIndexOperation calls
 * GetCapabilitySubclients before it narrows the request's app ids. It calls AuditOperation after
 * processing, and only when some subclient reported completion.
 */
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using System.Collections.Generic;
using System.Linq;
using TMMsgMsg;
using com.pelvevel.biz.DM2Audit;
using IndexOperationType = AppMsg.IndexOperationType;

namespace com.pelvevel.biz.search
{
    public class IndexOperationDeleteImpl : IndexOperationImpl
    {
        /// <summary>
        /// Throws error 10359 when the lookup gives null or an empty list, so deletion never goes
        /// ahead without permission on at least one subclient; the base PerformIndexOperation
        /// catches this and turns it into an errList entry.
        /// </summary>
        protected override List<int> GetCapabilitySubclients()
        {
            List<int> capabilitySubclients = null;
            capabilitySubclients = GetDeletePermissionSubclients(user.userGUID, user.userId);
            if (capabilitySubclients == null || capabilitySubclients.Count == 0)
            {
                throw new DM2WebLib.CustomException(10359, "user doesnt have delete data capability on any of the subclients");
            }
            LogUtil.getLogger().DebugLvl("IndexOperationDeleteImpl:GetCapabilitySubclients", 4, jobId,
                string.Format("User:{0} has delete data permission on subclients: [{1}]", user.userId, StringUtil.JoinValues<int>(",", capabilitySubclients)));
            return capabilitySubclients;
        }
    
        protected override void AuditOperation()
        {
            // The null-conditional check skips the audit when there is no response, no processing
            // info, or zero updated rows.
            if(operationResponse?.processingInfo?.updatedRows > 0)
                new XMLAudit().DeleteAuditXML(operationRequest, operationResponse.processingInfo.updatedRows);
        }
        protected override IndexOperationType GetTaskIndexOperationType()
        {
            return IndexOperationType.DELETE;
        }
        protected List<int> GetDeletePermissionSubclients(string userGUID,int userId)
        {
            List<int> capabilitySubclients = null;
            // Each inner list holds entities granted the deletion permission for this user; they
            // are flattened and reduced to distinct subclient ids.
            List<List<GenericEntity>> permissions = new dmSecurity().GetUserAssociationsForPermission(userGUID, userId,(int)EntityType.CVEntitySubclient, (int)PermissionType.CV_PERMISSION_DATA_DELETION, (int)PermissionState.CV_PERMISSION_ALLOWED);
            if (permissions?.Count > 0)
            {
                var subclientsPermited = permissions.SelectMany(e => e).Select(e => e.subclientId);
                if (subclientsPermited != null && subclientsPermited.Count() > 0)
                {
                    capabilitySubclients = subclientsPermited.Distinct().ToList();
                    // Entries with subclientId 0 are dropped; if every entry was 0 the result is
                    // an empty list, which the caller treats like null.
                    capabilitySubclients.RemoveAll(i => i == 0);
                }
            }
            return capabilitySubclients;
        }
    }
}
