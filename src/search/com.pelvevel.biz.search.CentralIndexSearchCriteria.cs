/*
 * Builds Solr-style query strings for a central content index and runs index operations with them.
 * A share-security filter limits results to items the logged-in user may view or edit. Atomic
 * updates set or clear sharing permission fields, and soft-delete updates mark matched items, and
 * optionally a folder's descendants, as deleted. PerformIndexOperation sets jobId and
 * searchRequest, builds search parameters, turns a delete request into one combined update and
 * sends it to each distinct server, or only the leader node in cloud or multi-node mode, then
 * merges the per-server responses. The comparison helpers adjust the shared QueryLayer's fields,
 * sort order and parameters before diff and sort stream decorators are stacked on it.
 */
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Utils;
using DM2WebLib.Utils.Helper;
using DM2WebLib.Utils.reqValidation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SearchParam = System.Collections.Generic.Dictionary<string, string>;
using System.IO;
using static Pelvevel.InfoRetrieval.Constants;
using Pelvevel.InfoRetrieval;
using Pelvevel.Utils;
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.security;

namespace com.pelvevel.biz.search
{
    using Constants = Pelvevel.InfoRetrieval.Constants;

    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        /// <summary>
        /// Returns an empty string when IsPermissionCheckNeeded is false, so callers must treat an
        /// empty result as no filter at all. Otherwise the result joins three parts with OR: items
        /// of the user's edge drive subclient, items with no explicit permissions or that inherit
        /// from a parent, and items with permissions set where the user, a group of the user or the
        /// public sharing user is allowed and no deny applies. The browse flag picks the view
        /// fields; false picks the edit fields.
        /// </summary>
        protected virtual string BuildShareSecurityCriteria(bool browse)
        {
            string securityFilterQuery = string.Empty;
            if (IsPermissionCheckNeeded())
            {
                CvEntitiesMsg.UserEntity userInfo;
                LogInInfo.GetLoggedInUserInfo(out userInfo);

                // Items whose APPID is this subclient form the first OR branch of the final
                // filter, so they match regardless of permission fields.
                int appid = new dmClient().GetEdgeDriveSubClient(userInfo.userId);

                List<string> sharePermissionFilters = new List<string>();
                sharePermissionFilters.Add(QueryLayer.BuildQuery(Constants.Field.IS_PERMISSION_SET, TRUE_STRING, QueryOperator.NOT));
                sharePermissionFilters.Add(QueryLayer.BuildQuery(Constants.Field.INHERIT_FROM_PARENT, TRUE_STRING, QueryOperator.OR));

                List<int> groupIds = new dmSecurity().GetGroupIdsOfUser(userInfo.userId);

                // Stays null when the user belongs to no group, which makes the group allow and
                // deny clauses below be skipped entirely.
                List<string> userGroupIds = null;
                if (groupIds != null && groupIds.Count > 0)
                {
                    userGroupIds = groupIds.Select(i => i.ToString()).ToList();
                }

                List<string> allowGroupPermissions = new List<string>();
                List<string> denyGroupPermissions = new List<string>();

                string allowUserPermissions = string.Empty;
                string denyUserPermissions = string.Empty;
                // The public sharing user gets no user-specific clauses; both strings stay empty,
                // and only the deny clause is guarded against that further down.
                if (userInfo.userId != dmSecurity.GetPublicSharingUserId())
                {
                    allowUserPermissions = QueryLayer.BuildQuery(browse ? Field.VIEW_USER_PERMISSIONS : Field.EDIT_USER_PERMISSIONS, userInfo.userId.ToString(), QueryOperator.OR);
                    denyUserPermissions = QueryLayer.BuildQuery(browse ? Field.DENY_VIEW_USER_PERMISSIONS : Field.DENY_EDIT_USER_PERMISSIONS, userInfo.userId.ToString(), QueryOperator.OR);
                }
                if (userGroupIds != null)
                {
                    allowGroupPermissions.Add(QueryLayer.BuildQuery(browse ? Field.VIEW_GROUP_PERMISSIONS : Field.EDIT_GROUP_PERMISSIONS, userGroupIds, QueryOperator.OR));
                    denyGroupPermissions.Add(QueryLayer.BuildQuery(browse ? Field.DENY_VIEW_GROUP_PERMISSIONS : Field.DENY_EDIT_GROUP_PERMISSIONS, userGroupIds, QueryOperator.OR));
                }
                // The public sharing user id is quoted and always added to the allow list, so a
                // publicly shared item passes even for a user with no groups.
                allowGroupPermissions.Add(QueryLayer.BuildQuery(browse ? Field.VIEW_USER_PERMISSIONS : Field.EDIT_USER_PERMISSIONS, string.Format("\"{0}\"", dmSecurity.GetPublicSharingUserId().ToString()), QueryOperator.OR));

                // Nesting from here: group allow list (OR) and group deny list (NOT) are joined by
                // AND; that result is ORed with the user allow clause; then the user deny clause,
                // if any, is attached with NOT under AND.
                List<string> queryStack = new List<string>();
                queryStack.Add(QueryLayer.BuildQuery(allowGroupPermissions, QueryOperator.OR));
                queryStack.Add(QueryLayer.BuildQuery(denyGroupPermissions, QueryOperator.NOT));

                List<string> permissionStack = new List<string>();
                permissionStack.Add(QueryLayer.BuildQuery(allowUserPermissions, QueryOperator.OR));
                permissionStack.Add(QueryLayer.BuildQuery(queryStack, QueryOperator.AND));

                List<string> deniedPermissionStack = new List<string>();
                deniedPermissionStack.Add(QueryLayer.BuildQuery(permissionStack, QueryOperator.OR));
                // Skipped for the public sharing user, whose deny string is empty.
                if (string.IsNullOrEmpty(denyUserPermissions) == false)
                {
                    deniedPermissionStack.Add(QueryLayer.BuildQuery(denyUserPermissions, QueryOperator.NOT));
                }

                List<string> permissionSetStack = new List<string>();
                permissionSetStack.Add(QueryLayer.BuildQuery(Constants.Field.IS_PERMISSION_SET, TRUE_STRING, QueryOperator.OR));
                permissionSetStack.Add(QueryLayer.BuildQuery(deniedPermissionStack, QueryOperator.AND));

                List<string> permissionFilter = new List<string>();
                permissionFilter.Add(QueryLayer.BuildQuery("APPID", appid.ToString(), QueryOperator.OR));
                permissionFilter.Add(QueryLayer.BuildQuery(sharePermissionFilters, QueryOperator.AND));
                permissionFilter.Add(QueryLayer.BuildQuery(permissionSetStack, QueryOperator.AND));

                securityFilterQuery = QueryLayer.BuildQuery(permissionFilter, QueryOperator.OR);

                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:BuildShareSecurityCriteria", 5, "share permissions filter {0}", securityFilterQuery);
            }
            return securityFilterQuery;
        }

        /// <summary>
        /// Produces one atomic update per user id and per group id in the entity, on the field
        /// PermissionHelper picks from the allow and view flags. Every field used is appended to
        /// permissionsAdded, once per id, so the caller can tell which permission fields this
        /// update touches. A null entity or null id lists yield no queries.
        /// </summary>
        private List<string> BuildPermissionUpdateQuery(ShareEntity entity, List<string> permissionsAdded, bool allow, bool view)
        {
            List<string> permissionUpdateQueries = new List<string>();
            if (entity != null)
            {
                if (entity.users != null)
                {
                    foreach (string userId in entity.users)
                    {
                        string permissionField = PermissionHelper.GetUserPermissionField(allow, view);
                        permissionsAdded.Add(permissionField);

                        permissionUpdateQueries.Add(QueryLayer.BuildAtomicUpdateQuery(permissionField, userId, string.Empty, false));
                    }
                }

                if (entity.groups != null)
                {
                    foreach (string groupId in entity.groups)
                    {
                        string permissionField = PermissionHelper.GetGroupPermissionField(allow, view);
                        permissionsAdded.Add(permissionField);

                        permissionUpdateQueries.Add(QueryLayer.BuildAtomicUpdateQuery(permissionField, groupId, string.Empty, false));
                    }
                }
            }

            return permissionUpdateQueries;
        }

        /// <summary>
        /// Always writes IS_PERMISSION_SET first, then the four allow/deny by view/edit
        /// combinations that are present. permissionsAdded is filled as a side effect and read by
        /// the caller to decide which fields to clear.
        /// </summary>
        private List<string> BuildPermissionUpdateQuery(ShareDetails shareDetails, List<string> permissionsAdded)
        {
            List<string> permissionUpdateQueries = new List<string>();

            if (shareDetails != null)
            {
                permissionsAdded.Add(Field.IS_PERMISSION_SET);

                // bool.ToString gives "True" or "False"; lowering it yields "true" or "false" for
                // the index field.
                permissionUpdateQueries.Add(QueryLayer.BuildAtomicUpdateQuery(Field.IS_PERMISSION_SET, shareDetails.isPermissionSet.ToString().ToLower()));

                if (shareDetails.permissions != null)
                {
                    if (shareDetails.permissions.allow != null)
                    {
                        permissionUpdateQueries.AddRange(BuildPermissionUpdateQuery(shareDetails.permissions.allow.view, permissionsAdded, true, true));
                        permissionUpdateQueries.AddRange(BuildPermissionUpdateQuery(shareDetails.permissions.allow.edit, permissionsAdded, true, false));
                    }

                    if (shareDetails.permissions.deny != null)
                    {
                        permissionUpdateQueries.AddRange(BuildPermissionUpdateQuery(shareDetails.permissions.deny.view, permissionsAdded, false, true));
                        permissionUpdateQueries.AddRange(BuildPermissionUpdateQuery(shareDetails.permissions.deny.edit, permissionsAdded, false, false));
                    }
                }
            }

            return permissionUpdateQueries;
        }

        /// <summary>
        /// Each field gets an atomic update with a null value. IS_PERMISSION_SET is never cleared
        /// here because it is always written explicitly by the share-details overload.
        /// </summary>
        private List<string> BuildClearPermissionQuery(List<string> clearFields)
        {
            List<string> clearQueries = new List<string>();
            foreach (string clearField in clearFields)
            {
                if (clearField.Equals(Field.IS_PERMISSION_SET) == false)
                {
                    clearQueries.Add(QueryLayer.BuildAtomicUpdateQuery(clearField, null));
                }
            }

            return clearQueries;
        }

        /// <summary>
        /// With clearPermissions set, every field in PermissionHelper.PermissionFields that the new
        /// share details did not write is cleared. For example, if only allow-view users are given,
        /// the allow-edit, deny-view and deny-edit fields are cleared while the allow-view field is
        /// replaced. With null share details nothing is written, so all permission fields other
        /// than IS_PERMISSION_SET are cleared.
        /// </summary>
        private List<string> BuildPermissionUpdateQuery(ShareDetails shareDetails, bool clearPermissions)
        {
            List<string> permissionUpdateQuery = new List<string>();
            List<string> permissionsAdded = new List<string>();

            if (shareDetails != null)
            {
                permissionUpdateQuery.AddRange(BuildPermissionUpdateQuery(shareDetails, permissionsAdded));
            }

            if (clearPermissions)
            {
                List<string> clearFields = PermissionHelper.PermissionFields.Where(field => permissionsAdded.Contains(field) == false).ToList();
                GlobalInitializer.getLogger().DebugLvl("BuildPermissionUpdateQuery", 5, "Clearing permission fields {0}", string.Join(",", clearFields));
                permissionUpdateQuery.AddRange(BuildClearPermissionQuery(clearFields));
            }

            return permissionUpdateQuery;
        }

        /// <summary>
        /// Virtual factory so a subclass can supply a different import handler.
        /// </summary>
        protected virtual ImportIndexHandler CreateImportIndexHandler(CVImportIndexReq importReq, bool cloudMode, bool multiNode)
        {
            return new ImportIndexHandler(importReq, cloudMode, multiNode);
        }

        /// <summary>
        /// Never lets an exception escape: CustomException keeps its own error code, any other
        /// exception becomes code 1003, and either way the error is placed on the returned
        /// response. A null source is only rejected, with code 1001, when the request starts or
        /// resumes the task; other operation types continue with an empty query string.
        /// </summary>
        public CVImportIndexResp ImportIndex(CVImportIndexReq importReq, SolrBaseSearchCriteria sourceSearchCriteria)
        {
            CVImportIndexResp opResp = null;
            try
            {
                if (sourceSearchCriteria == null)
                {
                    if (importReq.importOpType == ImportIndexOpType.INITIATE || importReq.importOpType == ImportIndexOpType.RESUME)
                    {
                        throw new CustomException(1001, "Source search criteria is null for starting or resuming the task");
                    }
                }

                string searchQuery = sourceSearchCriteria?.GetQueryString() ?? string.Empty;
                LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:ImportIndex", 5, "Search query for starting the import task: " + searchQuery);

                // The handler turns the request and the cloud and multi-node flags into a pair of
                // parameters passed on as Item1 and Item2.
                var importParams = CreateImportIndexHandler(importReq, IsCloudMode, IsMultiNode).FetchImportIndexParams();

                // Becomes null when no source criteria was given.
                QueryLayer.SourceQueryLayer = sourceSearchCriteria?.GetQueryLayer();

                opResp = QueryLayer.ImportIndex(searchQuery, importParams.Item1, importParams.Item2);
            }
            catch (CustomException cex)
            {
                LogUtil.getLogger().logException("CentralIndexSearchCriteria:ImportIndex", cex);
                opResp = opResp ?? new CVImportIndexResp();
                opResp.error = new Error()
                {
                    errLogMessage = cex.Message,
                    errorCode = cex.ErrorCode
                };
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("CentralIndexSearchCriteria:ImportIndex", ex);
                opResp = opResp ?? new CVImportIndexResp();
                opResp.error = new Error()
                {
                    errLogMessage = ex.Message,
                    errorCode = 1003
                };
            }
            return opResp;
        }

        /// <summary>
        /// Sends one update string to a single server through a fresh query layer initialized with
        /// only that host. Search-server failures become CustomException with code 3011 for
        /// unreachable hosts or 3014 for timeouts; every failure is recorded in the response's
        /// error list. The finally block always stores an entry keyed by the server URL, so every
        /// server tried appears in respList even when the call failed.
        /// </summary>
        protected void SubmitUpdateQuery(string updateString, CIServer server, ConcurrentDictionary<string, CVIndexOperationResp> respList)
        {
            CVSearchResp opResp = new CVSearchResp();
            try
            {
                try
                {
                    IQueryLayer queryLayer = CreateQueryLayer();
                    queryLayer.Initialize(new List<HostInfo>() { GetHostInfo(server) });
                    var extendedParams = new Dictionary<string, string>()
                    {
                        { EdgeExtendedParams.CACHE_UPDATE.ToString(), bool.FalseString.ToLower() }
                    };
                    SetRoutingKeyInExtendedParam(extendedParams);
                    // A null reply is replaced by an empty response so the finally block can read
                    // its fields.
                    opResp = queryLayer.UpdateDocuments(updateString, extendedParams) ?? new CVSearchResp();
                    if (opResp?.proccessingInfo != null)
                    {
                        LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:SubmitUpdateQuery", 2, jobId, $"Successfully updated [{opResp.proccessingInfo.updatedRows}] out of [{opResp.proccessingInfo.totalHits}] in [{opResp.proccessingInfo.timeTakenSeconds}] secs");
                    }
                }
                catch (SolrServerInitializationFailedException sife)
                {
                    // The failed host names reported by the exception are joined with commas into
                    // the message.
                    throw new CustomException(3011, "Failed to reach server " + string.Join(",", sife.GetFailedSolrHostnames()));
                }
                catch (SearchServerTimeoutException)
                {
                    throw new CustomException(3014, "Search server timed out");
                }
                catch (SearchServerException sve)
                {
                    throw new CustomException(3011, "Failed to reach server " + string.Join(",", sve.GetFailedSolrHostnames()));
                }
            }
            catch (CustomException ce)
            {
                opResp.errList = opResp.errList ?? new List<Error>();
                opResp.errList.Add(new Error() { errorCode = ce.ErrorCode, errLogMessage = ce.Message });
                LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:SubmitUpdateQuery", 1, $"Exception from [{server.cIServerURL}] : " + ce.Message);
                LogUtil.getLogger().logException("CentralIndexSearchCriteria:SubmitUpdateQuery", ce);
            }
            catch (Exception ex)
            {
                opResp.errList = opResp.errList ?? new List<Error>();
                opResp.errList.Add(new Error() { errorCode = 1003, errLogMessage = ex.Message });
                LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:SubmitUpdateQuery", 1, $"Exception from [{server.cIServerURL}] : " + ex.Message);
                LogUtil.getLogger().logException("CentralIndexSearchCriteria:SubmitUpdateQuery", ex);
            }
            finally
            {
                respList[server.cIServerURL] = new CVIndexOperationResp() { processingInfo = opResp.proccessingInfo, errList = opResp.errList };
            }
        }

        /// <summary>
        /// Servers are first made distinct by URL. For example, eight entries sharing six URLs give
        /// six targets, run at most five at a time. In cloud or multi-node mode the list is cut to
        /// the single leader node picked by AnalyticsEngineImpl. The returned dictionary is keyed
        /// by server URL.
        /// </summary>
        protected ConcurrentDictionary<string, CVIndexOperationResp> SubmitParallelUpdateQuery(string updateString, List<CIServer> servers)
        {
            List<CIServer> ingestionServers = servers.DistinctBy(server => server.cIServerURL).ToList();
            //if Index is cloud mode we need to send requests to only one node, others will work in sync. 
            if (IsCloudMode || IsMultiNode)
            {
                ingestionServers = new List<CIServer>() { AnalyticsEngineImpl.GetLeaderNodeServer(ingestionServers) };
            }

            ConcurrentDictionary<string, CVIndexOperationResp> respList = new ConcurrentDictionary<string, CVIndexOperationResp>();

            Parallel.ForEach(ingestionServers, new ParallelOptions() { MaxDegreeOfParallelism = 5 }, server =>
            {
                // Each parallel task passes the result of server.Clone() to SubmitUpdateQuery
                // instead of the shared list entry.
                var rawServer = server.Clone();
                SubmitUpdateQuery(updateString, rawServer, respList);
            });

            return respList;
        }

        /// <summary>
        /// Clauses the caller joins with AND: the subclient's APPID and the current query from
        /// GetQueryUrl. In STANDARD mode only items whose CI state is CI_STATE_SUCCESS_EDGE are
        /// added as a further condition.
        /// </summary>
        protected virtual List<string> GetDeletionMatchQueries()
        {
            var queryFilters = new List<string>()
            {
                QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.AND),
                GetQueryUrl()
            };

            if (IsEndUserErase(searchRequest.mode))
            {
                queryFilters.Add(QueryLayer.BuildQuery(ContentField.CISTATE, Constants.CI_STATE_SUCCESS_EDGE, QueryOperator.AND));
            }

            return queryFilters;
        }
        /// <summary>
        /// Three atomic field updates for a soft delete: the new CI state, a fresh deletion seed,
        /// and the deletion time. The seed is a new Guid in "N" format, 32 hex digits without
        /// hyphens; the time is the local clock converted to Unix time.
        /// </summary>
        protected virtual List<string> BuildDeletionUpdateQueries(string ciState)
        {
            return new List<string>()
            {
                QueryLayer.BuildAtomicUpdateQuery(ContentField.CISTATE, ciState),
                QueryLayer.BuildAtomicUpdateQuery(ContentField.DELETION_SEED, Guid.NewGuid().ToString("N"), reset: false),
                QueryLayer.BuildAtomicUpdateQuery(ContentField.DATE_DELETED, Helpers.DateTimeToUnixTime(DateTime.Now).ToString())
            };
        }

        /// <summary>
        /// Wraps the three field updates into one atomic update applied to every document matching
        /// matchQuery.
        /// </summary>
        protected virtual string BuildDeletionUpdateQuery(string matchQuery,  string cistate)
        {
            List<string> queries = BuildDeletionUpdateQueries(cistate);
            return QueryLayer.BuildAtomicUpdateQuery(queries, matchQuery, false);
        }

        /// <summary>
        /// Returns two updates for a folder delete. The first uses a graph query that walks from
        /// the matched items along PARENT_GUID to CONTENTID and marks what it reaches as
        /// recursively soft-deleted; the second marks the matched items themselves as soft-deleted.
        /// In STANDARD mode the traversal is also restricted to CI_STATE_SUCCESS_EDGE items.
        /// </summary>
        protected virtual List<string> BuildFolderDeletionUpdateQueries()
        {
            string additionalQuery = null;
            if (IsEndUserErase(searchRequest.mode))
            {
                additionalQuery = QueryLayer.BuildQuery(ContentField.CISTATE, Constants.CI_STATE_SUCCESS_EDGE, QueryOperator.AND);
            }
            string matchQuery = QueryLayer.BuildQuery(GetDeletionMatchQueries(), QueryOperator.AND);

            string graphSoftDeleteQuery = QueryLayer.BuildGraphQueryParameter(Constants.ContentField.PARENT_GUID, Constants.ContentField.CONTENTID,
                matchQuery, false, additionalQuery);

            return new List<string> { BuildDeletionUpdateQuery(graphSoftDeleteQuery, Constants.CI_STATE_RECURSIVE_SOFT_DELETED),
                                      BuildDeletionUpdateQuery(matchQuery, Constants.CI_STATE_SOFT_DELETED)};
        }

        /// <summary>
        /// True only for the two admin single-user modes; used to decide auditing of deletes.
        /// </summary>
        protected bool IsAdminErase(SiteMode mode)
        {
            return mode == SiteMode.ADMIN_SINGLE_USER_MODE || mode == SiteMode.ADMIN_SINGLE_DOWNLOAD_ALL_SELECTED_ITEMS;
        }

        protected bool IsEndUserErase(SiteMode mode)
        {
            return mode == SiteMode.STANDARD;
        }

        /// <summary>
        /// Only DELETE operations in an admin erase mode are flagged for auditing; the flag is
        /// returned as the first tuple value of PerformIndexOperation.
        /// </summary>
        protected virtual bool AuditIndexOperation(CVIndexOperationReq opReq)
        {
            return opReq.opType == CVIndexOpType.DELETE && IsAdminErase(opReq.searchReq.mode);
        }

        /// <summary>
        /// Empty hook run after a delete; subclasses override it to add follow-up work.
        /// </summary>
        protected virtual void PostDeleteActions(CVIndexOperationReq operationReq, CVIndexOperationResp operationResp)
        {
        }

        protected virtual void PostIndexOperationAction(CVIndexOperationReq operationReq, CVIndexOperationResp operationResp)
        {
            if (operationReq.opType == CVIndexOpType.DELETE)
            {
                PostDeleteActions(operationReq, operationResp);
            }
        }

        /// <summary>
        /// Empty hook called before folder delete queries are built; an override can throw to
        /// reject the request.
        /// </summary>
        protected virtual void ValidateFolderDeleteRequest()
        {
        }

        /// <summary>
        /// skipBackupDelete wins over folderDelete when both are set. It returns an empty list,
        /// which leads BuildIndexOperationQuery to return null and PerformIndexOperation to send
        /// nothing. A missing deleteOption falls through to the plain single soft-delete update.
        /// </summary>
        protected List<string> BuildDeleteIndexOperationQueries(CVIndexOperationReq opReq)
        {
            List<string> deleteIndexOperations = new List<string>();

            if (opReq.deleteOption?.skipBackupDelete ?? false)
            {
                LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:BuildDeleteIndexOperationQueries", 1, jobId, "Backup delete is skipped as per input. Items will not be marked deleted in index");
                return deleteIndexOperations;
            }
            else if(opReq.deleteOption?.folderDelete ?? false)
            {
                ValidateFolderDeleteRequest();
                LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:BuildDeleteIndexOperationQueries", 1, jobId, "This is a folder delete request");
                deleteIndexOperations.AddRange(BuildFolderDeletionUpdateQueries());
            }
            else
            {
                string matchQuery = QueryLayer.BuildQuery(GetDeletionMatchQueries(), QueryOperator.AND);
                deleteIndexOperations.Add(BuildDeletionUpdateQuery(matchQuery, Constants.CI_STATE_SOFT_DELETED));
            }
            return deleteIndexOperations;
        }

        /// <summary>
        /// Only DELETE produces queries; for any other operation type, or an empty query list, the
        /// result is null and no update is sent.
        /// </summary>
        protected string BuildIndexOperationQuery(CVIndexOperationReq opReq)
        {
            string updateQuery = null;
            List<string> indexOperationQueries = new List<string>();
            if (opReq.opType == CVIndexOpType.DELETE)
            {
                indexOperationQueries = BuildDeleteIndexOperationQueries(opReq);
            }

            if (indexOperationQueries?.Count > 0)
            {
                updateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(indexOperationQueries);
            }
            return updateQuery;
        }

        /// <summary>
        /// Throws CustomException 3012 when the operation is not supported for this subclient.
        /// jobId and searchRequest are set before BuildSearchParameters and the query builders,
        /// which read searchRequest.mode. PostIndexOperationAction runs even when no update was
        /// sent, and then receives an empty response.
        /// </summary>
        public virtual Tuple<bool, CVIndexOperationResp> PerformIndexOperation(CVIndexOperationReq opReq)
        {
            if (!IsIndexOperationSupported(opReq))
            {
                throw new CustomException(3012, $"Current Index operation is not supported for this subclient : [{apid}]");
            }

            bool isAuditEnabled = AuditIndexOperation(opReq);
            CVIndexOperationResp opResp = new CVIndexOperationResp();
            jobId = (ulong)opReq.jobId;
            searchRequest = opReq.searchReq;

            BuildSearchParameters();

            string updateString = BuildIndexOperationQuery(opReq);

            if (string.IsNullOrEmpty(updateString) == false)
            {
                // Uses the servers field; the response merges one entry per server that was tried.
                var respList = SubmitParallelUpdateQuery(updateString, servers);
                opResp = ProcessIndexOperationResponse(opReq.opType, respList);
            }

            PostIndexOperationAction(opReq, opResp);

            return Tuple.Create(isAuditEnabled, opResp);
        }

        /// <summary>
        /// Merges the per-server responses with CombineResponse and logs the total updated rows,
        /// hits and seconds taken.
        /// </summary>
        protected CVIndexOperationResp ProcessIndexOperationResponse(CVIndexOpType opType, ConcurrentDictionary<string, CVIndexOperationResp> respList)
        {
            CVIndexOperationResp finalResponse = respList.CombineResponse();

            LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:ProcessDeleteResponse", 2, jobId, $"Total updated [{finalResponse.processingInfo.updatedRows}] out of [{finalResponse.processingInfo.totalHits}] in [{finalResponse.processingInfo.timeTakenSeconds}] secs");
            return finalResponse;
        }

        /// <summary>
        /// Default reports completion at once without doing any work; subclasses override it.
        /// </summary>
        public virtual GenericAsyncResp ProcessCIPreviewRetention(CVCentralIndexItemReq req)
        {
            return new GenericAsyncResp()
            {
                status = ProcessingStatus.StatusComplete
            };
        }

        /// <summary>
        /// Field that identifies an item in a comparison; by default the content id.
        /// </summary>
        protected virtual string GetComparsionIdField()
        {
            return ContentField.CONTENTID;
        }

        /// <summary>
        /// Field whose values decide whether two items with the same id differ; by default the
        /// content hash.
        /// </summary>
        protected virtual string GetCompareOnField()
        {
            return ContentField.CONTENT_HASH;
        }

        /// <summary>
        /// Adds the field only when the current field list lacks it, so a field is never listed
        /// twice.
        /// </summary>
        protected void EnsureQueryFieldList(string field)
        {
            if (QueryLayer.Fields?.Contains(field) == false)
            {
                QueryLayer.Fields = QueryLayer.Fields ?? new List<string>();
                QueryLayer.Fields.Add(field);
            }
        }
        /// <summary>
        /// Rebuilds SortFields with the given field inserted first as ascending, then puts back the
        /// earlier entries. If the field was already sorted, its earlier direction is written back
        /// over the ascending value. For example, {date: DESC, CONTENTID: DESC} becomes CONTENTID
        /// first with DESC kept, then date DESC.
        /// </summary>
        protected void EnsureSortFields(string field)
        {
            //insert as first sort item to ensure the sorting happens on field on priority
            var sortCopy = new Dictionary<string, int>(QueryLayer.SortFields);
            QueryLayer.SortFields.Clear();
            QueryLayer.SortFields[field] = (int)QueryOrderDirection.ASC;
            foreach(var entry in sortCopy)
            {
                QueryLayer.SortFields[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Makes sure the id and compare fields are returned, drops COMPARE_RESULT from the
        /// requested fields, and puts the id field that GetDiffStream matches on at the front of
        /// the sort. It also removes GROUP_COUNT and sets STREAM_ELEMENT_CACHE to "false" in the
        /// extended parameters.
        /// </summary>
        protected virtual void InitQueryLayerForComparison()
        {
            EnsureQueryFieldList(GetComparsionIdField());
            EnsureQueryFieldList(GetCompareOnField());
            if (QueryLayer?.Fields?.Contains(Field.COMPARE_RESULT) == true)
            {
                QueryLayer.Fields.Remove(Field.COMPARE_RESULT);
            }

            EnsureSortFields(GetComparsionIdField());

            if (QueryLayer.ExtendedSearchParameters.ContainsKey(ExtendedParams.GROUP_COUNT.ToString()))
            {
                QueryLayer.ExtendedSearchParameters.Remove(ExtendedParams.GROUP_COUNT.ToString());
            }
            QueryLayer.ExtendedSearchParameters[ExtendedParams.STREAM_ELEMENT_CACHE.ToString()] = new List<string>() { bool.FalseString.ToLower() };
        }

        /// <summary>
        /// Adds a range filter on fieldName to the first common filter group, creating the group,
        /// filter and filter list when missing. The from and to times become the two values, in
        /// that order. searchRequest.advSearchGrp must already be set.
        /// </summary>
        protected void AddTimeRangeForComparison(string fieldName, CVTimeRange timeRange)
        {
            searchRequest.advSearchGrp.commonFilter = searchRequest.advSearchGrp.commonFilter ?? new List<CVSearchGroup>();
            if (searchRequest.advSearchGrp.commonFilter.Count == 0)
            {
                searchRequest.advSearchGrp.commonFilter.Add(new CVSearchGroup());
            }

            searchRequest.advSearchGrp.commonFilter[0].filter = searchRequest.advSearchGrp.commonFilter[0].filter ?? new CVSearchFilter();
            searchRequest.advSearchGrp.commonFilter[0].filter.filters = searchRequest.advSearchGrp.commonFilter[0].filter.filters ?? new List<FieldValue>();

            searchRequest.advSearchGrp.commonFilter[0].filter.filters.Add(new FieldValue()
            {
                field = fieldName,
                fieldValues = new Value()
                {
                    values = new List<string>()
                    {
                         timeRange.fromTime.ToString(),
                         timeRange.toTime.ToString()
                    }
                }
            });
        }

        /// <summary>
        /// Builds a stream from the current search query. When the DumpStreamResults registry
        /// setting is true (default false), it also executes the stream and, if it is a CVStream,
        /// writes it out tagged with context. The unexecuted stream layer is returned either way.
        /// </summary>
        protected IStreamLayer GetStream(string context = null)
        {

            IStreamLayer sourceStream = QueryLayer.GetStream(InitiateSearchQuery());
            //this is in place so that in future, the stream can be dumped in csv/log for debugging
            if (dmConf.GetWebSearchServerRegistrySettingAsBoolean("DumpStreamResults", false))
            {
                var cvStream = sourceStream.ExecuteStream() as CVStream;
                if(cvStream != null)
                {
                    WriteStream(cvStream, context);
                }
            }
            return sourceStream;
        }
        /// <summary>
        /// Stacks a DIFF decorator whose ID parameter is the comparison id field and whose COMPARE
        /// parameter is the compare-on field. The left stream is added before the right.
        /// </summary>
        protected IStreamLayer GetDiffStream(IStreamLayer leftStream, IStreamLayer rightStream)
        {
            return QueryLayer.CreateStream(StreamDecoratorTypes.DIFF).BuildStream("ID", GetComparsionIdField())
                                                           .BuildStream("COMPARE", GetCompareOnField())
                                                           .AddStream(leftStream)
                                                           .AddStream(rightStream);
        }

        /// <summary>
        /// Sort fields come only from the request's sortParams; a later entry for the same field
        /// overwrites an earlier one, and no sortParams gives an empty sort map.
        /// </summary>
        protected IStreamLayer GetClientSortedStream(IStreamLayer sourceStream)
        {
            Dictionary<string, int> sortFields = new Dictionary<string, int>();
            searchRequest?.searchProcessingInfo?.sortParams?.ForEach(sp => { sortFields[sp.sortField] = (int)sp.sortDirection; });
            return GetSortedStream(sourceStream, sortFields);
        }

        /// <summary>
        /// COMPARE_RESULT ascending is put first so results group by comparison outcome, followed
        /// by the client sorts. A client sort on COMPARE_RESULT replaces its direction.
        /// </summary>
        protected IStreamLayer GetCompareSortedStream(IStreamLayer sourceStream)
        {
            Dictionary<string, int> sortFields = new Dictionary<string, int>() { { Field.COMPARE_RESULT, (int)QueryOrderDirection.ASC } };
            searchRequest?.searchProcessingInfo?.sortParams?.ForEach(sp => { sortFields[sp.sortField] = (int)sp.sortDirection; });
            return GetSortedStream(sourceStream, sortFields);
        }

        /// <summary>
        /// Wraps sourceStream in a SORT decorator driven by the field-to-direction map.
        /// </summary>
        protected IStreamLayer GetSortedStream(IStreamLayer sourceStream, Dictionary<string, int> sortFields)
        {
            return QueryLayer.CreateStream(StreamDecoratorTypes.SORT).BuildStream("SORT", sortFields).AddStream(sourceStream);
        }
    }
}
