/*
 * Implements the index-item operations of SearchImpl against the central index. Most public
 * methods fill in default indexing options when the request has none, create a
 * CentralIndexSearchCriteria for the subclient's index server, and forward the request to the
 * matching criteria call. Most of them run inside a MethodDiagFactory scope and turn failures into
 * a GenericResp: 3014 for TimeoutException, the exception's own code for CustomException, 3020 for
 * ExistingFilePathException where it is caught, and 3001 otherwise. EnableInheritance first runs
 * AdjustProperties, which loads parent metadata in one batch, copies parent permissions onto the
 * items, and restores items whose cvflags is "3".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.pelvevel.biz.legacy;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using DM2WebDB;
using DM2WebLib.Search;
using static com.pelvevel.biz.common.utils;
using DM2WebLib;
using DM2WebLib.Utils;
using Pelvevel.InfoRetrieval;
using DM2WebLib.Search.Utils;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
     public partial class SearchImpl
    {
        /// <summary>
        /// Marks every item in the request to inherit from its parent, copies the parent's share
        /// permissions onto it, and writes the result to the index. The work runs in this order:
        /// set options, set the inherit flag, run AdjustProperties, then UpdateIndex. Failures come
        /// back as error codes in the returned GenericResp and are not rethrown.
        /// </summary>
        public GenericResp EnableInheritance(CVCentralIndexItemReq req)
        {
            GenericResp resp = new GenericResp();
            string sModuleName = "SearchImpl:EnableInheritance";

            try
            {
                // The scope is opened with the "Mutex_Central_Index_" name, the subclient id, the
                // request and the response, and a timeout argument of 30 * 60 * 1000 = 1,800,000.
                // A TimeoutException raised inside the inner try is reported as 3014. Any
                // exception raised while the scope is created or disposed skips the inner handlers
                // and reaches the outer catch, which reports 3001.
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.UpdateMetadata, req.appId.subclientId, req, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            if (req.indexingOptions == null)
                            {
                                // A request without options gets the shared default from
                                // SearchUtils. The default is stored on the caller's request
                                // object, so the caller sees it after the call returns.
                                req.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                            }

                            // This is forced to false even when the caller supplied its own
                            // options. It changes the caller's IndexingOptions instance, not a
                            // copy.
                            req.indexingOptions.increaseTicks = false;
                            foreach (CVCentralIndexItem item in req.indexItems)
                            {
                                // Boolean.TrueString.ToLower() yields "true". The flag must be set
                                // before AdjustProperties runs, because AdjustProperties and
                                // PopulatePermissions decide per item through IsInheritFromParent
                                // whether to copy parent permissions.
                                CentralIndexHelper.setProp(item, "INHERIT_FROM_PARENT", Boolean.TrueString.ToLower());
                            }

                            // fixPath is false, so item paths stay as they are. resetPermission is
                            // true, so any permission field the item lacks after parent
                            // permissions are copied is cleared. Items with cvflags "3" are
                            // restored inside this call, before the index update below.
                            AdjustProperties(req, false, true);

                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)req.appId.subclientId, GetIndexServer(req));
                            // The items are sent to the index only after AdjustProperties has
                            // changed them in place, so the index receives the inherit flag and
                            // the copied permissions together.
                            csc.UpdateIndex(req, true);
                        }
                        catch (TimeoutException)
                        {
                            // The log line and the 3014 code treat the TimeoutException as a mutex
                            // timeout for this subclient. A new GenericResp replaces the one given
                            // to the scope.
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", req.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            // The CustomException's own error code and message are passed straight
                            // through to the caller.
                            resp = new GenericResp { errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while EnableInheritance!
                            resp = new GenericResp();
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while EnableInheritance!
                resp = new GenericResp();
                // This handler is reached only by exceptions raised outside the inner try, for
                // example while the diagnostic scope is created or disposed.
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;
        }

        /// <summary>
        /// Loads parent metadata for a batch of items and applies it. With fixPath, each item is
        /// moved under its parent's current folder. When permissions are enabled, an inheriting
        /// item receives its parent's share permissions. Items with cvflags "3" are restored by
        /// guid at the end. Every item is changed in place. Parents are found by parentGuid when
        /// one is set; otherwise the item's directory path is used.
        /// </summary>
        private void AdjustProperties(CVCentralIndexItemReq req, bool fixPath = false, bool resetPermission = false)
        {
            dmClient dm = new dmClient();
            // The subclient's delimiter is used for every directory-name, file-name and combine
            // call below, so paths are split and joined the same way that subclient stores them.
            PathImpl path = new PathImpl(dm.GetDelimiter(req.appId.subclientId));
            List<string> parentGuidList = new List<string> ();
            // Holds the items to restore. It shares appId and indexingOptions with the incoming
            // request. Its indexItems stays null until the first item with cvflags "3" is found,
            // and that null is what skips the restore step at the end.
            CVCentralIndexItemReq updateReq = new CVCentralIndexItemReq { appId = req.appId, indexingOptions = req.indexingOptions };
            List<string> inheritPaths = new List<string>();
            List<string> properties = new List<string>();
            // Only these fields are requested from the index for parent lookups, plus the
            // permission fields when permissions are enabled.
            properties.Add ("CONTENTID");
            properties.Add("FILE_FOLDER");
            properties.Add("CI_URL");

            bool permissionEnabled = PermissionHelper.IsPermissionsEnabled(req.appId.subclientId);
            if (permissionEnabled)
            {
                // The permission fields are fetched only when the subclient has permissions
                // enabled. When they are off, parentMap entries carry no share data to copy.
                properties.AddRange(PermissionHelper.PermissionFields);
            }

            // fetch parent metadata
            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // A parent guid takes precedence. A path is gathered only for items that have no
                // parent guid and inherit from their parent, so non-inheriting items without a
                // guid add nothing to the lookup.
                if (!string.IsNullOrEmpty(item.parentGuid))
                {
                    parentGuidList.Add(item.parentGuid);
                }
                else
                {
                    if (IsInheritFromParent(item))
                    {
                        // The item's parent directory becomes a lookup key. The second loop
                        // computes the same GetDirectoryName value again, so the key it looks up
                        // matches this one.
                        inheritPaths.Add(path.GetDirectoryName(item.itemPath));
                    }
                }

                // Only the exact string "3" matches; other cvflags values are ignored here.
                if (item.cvflags == "3")
                {
                    // The restore entry carries only the guid. The item's other fields are not
                    // copied into updateReq.
                    CVCentralIndexItem updateItem = new CVCentralIndexItem();
                    updateItem.guid = item.guid;
                    if (updateReq.indexItems == null)
                    {
                        updateReq.indexItems = new List<CVCentralIndexItem>();
                    }
                    // This is logged at error level under the "SearchImpl:FixPath" tag for every
                    // matching item, whichever caller is running.
                    GlobalInitializer.getLogger().Error("SearchImpl:FixPath", "Found item which was deleted and recreated:{0}", item.itemPath);
                    updateReq.indexItems.Add(updateItem);
                }
            }

            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)req.appId.subclientId, GetIndexServer(req));
            // A single call fetches metadata for all gathered guids and paths together. The
            // returned dictionary is read by parentGuid in the first branch below and by parent
            // directory path in the second.
            Dictionary<string, GResultItem> parentMap = csc.RetrieveCurrentMetadata(parentGuidList, inheritPaths, properties, true); 

            foreach (CVCentralIndexItem item in req.indexItems)
            {
                // An item whose parentGuid is set but missing from the map does not stop here. It
                // falls through to the path branch when it has an itemPath.
                if (!string.IsNullOrEmpty(item.parentGuid) && parentMap.ContainsKey(item.parentGuid))
                {
                    // The item is moved under the parent's current folderPath and keeps its own
                    // file name, taken from its existing itemPath.
                    if (fixPath && parentMap[item.parentGuid] != null)
                    {
                        item.itemPath = path.CombinePath(parentMap[item.parentGuid].folderPath, path.GetFileName(item.itemPath));
                    }
                    // Permissions are copied only when all three hold: permissions are enabled,
                    // the item inherits, and the map holds a non-null entry for this guid.
                    if(permissionEnabled && IsInheritFromParent(item) && parentMap[item.parentGuid] != null)
                    {
                        PopulatePermissions(item, parentMap[item.parentGuid].shareDetails, resetPermission);
                    }
                }
                else if (!string.IsNullOrEmpty(item.itemPath))
                {
                    // This path lookup is tried for items without a usable parent guid. For items
                    // that had a parent guid, their directory was not part of the lookup, so a
                    // match depends on what RetrieveCurrentMetadata returns for the other keys.
                    string parentPath = path.GetDirectoryName(item.itemPath);
                    if (permissionEnabled && IsInheritFromParent(item) && parentMap.ContainsKey(parentPath) && parentMap[parentPath] != null)
                    {
                        PopulatePermissions(item, parentMap[parentPath].shareDetails, resetPermission);
                    }
                }
            }

            // updateReq is always non-null here. The restore runs only when at least one item had
            // cvflags "3".
            if (updateReq != null && updateReq.indexItems != null)
            {
                // The criteria is called directly, not through the public RestoreDeletedItems. No
                // second diagnostic scope is opened while the caller's scope is still held. The
                // restore happens after the permission changes above and before the caller updates
                // the index.
                csc.RestoreDeletedItems(updateReq);
            }
        }

        /// <summary>
        /// Copies a parent's ShareDetails into permission properties on the item, then optionally
        /// clears every permission field the item has no value for. It returns at once when the
        /// item does not inherit. A null shareDetails copies nothing but still allows the reset
        /// step to run.
        /// </summary>
        private void PopulatePermissions (CVCentralIndexItem item, ShareDetails shareDetails, bool resetPermission = false)
        {
            GlobalInitializer.getLogger().DebugLvl("SearchImpl:PopulatePermissions", 2, "PopulatePermissions entered with   resetPermissions:{0}", resetPermission);
            // Callers in this file already check IsInheritFromParent, but this guard keeps the
            // method correct if it is called on its own.
            if (!IsInheritFromParent(item))
            {
                GlobalInitializer.getLogger().DebugLvl("SearchImpl:PopulatePermissions", 2, "InheritFromParent is false. Not populating permission from parent..");
                return;
            }

            if (shareDetails != null)
            {
                // IS_PERMISSION_SET is written whenever share details exist, even when the
                // permissions object below is null.
                CentralIndexHelper.setProp (item, "IS_PERMISSION_SET", shareDetails.isPermissionSet.ToString());
                if (shareDetails.permissions != null)
                {
                    if (shareDetails.permissions.allow != null)
                    {
                        // The allow list is written through allow = true and the deny list through
                        // allow = false. Each list is written only when it is present.
                        PopulateShareControl(item, shareDetails.permissions.allow, true);
                    }

                    if (shareDetails.permissions.deny != null)
                    {
                        PopulateShareControl(item, shareDetails.permissions.deny, false);
                    }
                }
            }

            // The reset clears every permission field that has no non-empty value on the item. For
            // example, if PermissionFields has four fields and the parent supplied only an
            // allow-view user list, the other three are cleared. With a null shareDetails, every
            // permission field without a value is cleared.
            if (resetPermission && item.customProperties != null && item.customProperties.nameValues != null)
            {
                // Every custom property with a non-empty value counts as already added, including
                // values the item had before this call, not just the ones copied from the parent.
                List<string> permissionsAdded = item.customProperties.nameValues.FindAll(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Name).ToList();
                List<string> permissionsToBeReset = PermissionHelper.PermissionFields.Where(p => !permissionsAdded.Contains(p)).ToList();
                foreach (string resetField in permissionsToBeReset)
                {
                    CentralIndexHelper.clearProp(item, resetField);
                }
            }
        }

        /// <summary>
        /// Splits one allow or deny ShareControl into its view part (view = true) and its edit part
        /// (view = false). A part is skipped when it is null.
        /// </summary>
        private void PopulateShareControl (CVCentralIndexItem item, ShareControl control, bool allow)
        {
            if (control.view != null)
            {
                PopulateShareEntity(item, control.view, allow, true);
            }

            if (control.edit != null)
            {
                PopulateShareEntity(item, control.edit, allow, false);
            }
        }

        /// <summary>
        /// Writes the users and groups strings into the field that PermissionHelper picks for this
        /// allow/view pair. Across allow or deny, view or edit, and users or groups, there are
        /// eight possible field lookups. A null list leaves its field untouched.
        /// </summary>
        private void PopulateShareEntity(CVCentralIndexItem item, ShareEntity entity, bool allow, bool view)
        {
            if (entity.users != null)
            {
                CentralIndexHelper.setProp(item, PermissionHelper.GetUserPermissionField(allow, view), entity.users);
            }

            if (entity.groups != null)
            {
                CentralIndexHelper.setProp(item, PermissionHelper.GetGroupPermissionField(allow, view), entity.groups);
            }
        }

        /// <summary>
        /// Returns the chain of nodes linked by fromField to toField, as computed by the criteria's
        /// GetAllNodes. It opens no diagnostic scope or mutex. The server is resolved from the
        /// request's cloudId through GetCIServer, not GetIndexServer. Any exception is reported in
        /// resp.error with code 3001.
        /// </summary>
        public CVCentralIndexItemResp GetAllNodes(CVCentralIndexItemReq itemReq, string fromField, string toField, bool includeCurrentItem = false, bool topToBottom = true, 
            bool includeDeletedItems = false)
        {
            CVCentralIndexItemResp resp = new CVCentralIndexItemResp();
            string sModuleName = "SearchImpl:GetAllNodes";
            try
            {
                if (GlobalInitializer.IsVerbose)
                {
                    // The full request is encoded only when verbose logging is on, because
                    // EncodeWrapper serializes the whole request.
                    GlobalInitializer.getLogger().DebugLvl(sModuleName, 5, "Request: {0}", EncodeWrapper(itemReq));
                }

                if (itemReq.indexingOptions == null)
                {
                    itemReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                }

                // This is the only method in this file that picks its server through GetCIServer
                // with the subclient id and cloudId.
                CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)itemReq.appId.subclientId, GetCIServer((int)itemReq.appId.subclientId, itemReq.cloudId));

                resp = csc.GetAllNodes(itemReq, fromField, toField, includeCurrentItem, topToBottom, includeDeletedItems);
            }

            catch (Exception e)
            {
                // When the criteria call throws, resp is still the empty response created above,
                // and only its error member is filled in.
                resp.error = new GenericResp();
                resp.error.errorMessage = e.Message;
                resp.error.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }

        /// <summary>
        /// Calls GetAllNodes with CONTENTID as fromField and PARENT_GUID as toField. The defaults
        /// leave out the current item and deleted items and use topToBottom = true.
        /// </summary>
        public CVCentralIndexItemResp GetAllParents (CVCentralIndexItemReq itemReq)
        {
            return GetAllNodes(itemReq, "CONTENTID", "PARENT_GUID");
        }

        /// <summary>
        /// Restores deleted items inside the shared "Mutex_Central_Index_" diagnostic scope, with
        /// default options when none are given.
        /// </summary>
        public GenericResp RestoreDeletedItems(CVCentralIndexItemReq undeleteReq)
        {
            GenericResp resp = new GenericResp();
            string sModuleName = "SearchImpl:RestoreDeletedItems";
            try
            {
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.Undelete, undeleteReq.appId.subclientId, undeleteReq, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            if (undeleteReq.indexingOptions == null)
                            {
                                undeleteReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                            }


                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)undeleteReq.appId.subclientId, GetIndexServer(undeleteReq));
                            csc.RestoreDeletedItems(undeleteReq);
                        }
                        catch (Pelvevel.InfoRetrieval.ExistingFilePathException ep)
                        {
                            // ExistingFilePathException is handled first and reported as 3020. The
                            // original response object is kept and filled in, not replaced.
                            resp.errorMessage = ep.Message;
                            resp.errorCode = 3020;
                            GlobalInitializer.getLogger().Error(sModuleName, ep.Message);
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", undeleteReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            resp = new GenericResp { errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while UndeleteItems!
                            resp = new GenericResp();
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while UndeleteItems!
                resp = new GenericResp();
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }
        /// <summary>
        /// Deletes the request's items through the criteria under the shared "Mutex_Central_Index_"
        /// scope, filling in default options when none are given.
        /// </summary>
        public GenericResp DeleteItems(CVCentralIndexItemReq deleteReq)
        {
            GenericResp resp = new GenericResp();
            string sModuleName = "SearchImpl:DeleteItems";
            try
            {
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.Delete, deleteReq.appId.subclientId, deleteReq, resp, "Mutex_Central_Index_" , 30*60*1000))
                {
                    {
                        try
                        {
                            if(deleteReq.indexingOptions == null)
                            {
                                deleteReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                            }

                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)deleteReq.appId.subclientId, GetIndexServer(deleteReq));
                            // The request is forwarded unchanged apart from the defaulted options.
                            csc.DeleteItems(deleteReq);
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", deleteReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            resp = new GenericResp { errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while DeleteItems!
                            resp = new GenericResp();
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while DeleteItems!
                resp = new GenericResp();
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }
        /// <summary>
        /// Splits the request's items into path changes and index updates. It runs
        /// MoveOrRenameItems on the first group, then UpdateIndex on the second, all inside one
        /// diagnostic scope.
        /// </summary>
        public GenericResp UpdateItems (CVCentralIndexItemReq updateReq)
        {
            string sModuleName = "SearchImpl:UpdateItems";
            GenericResp resp = new GenericResp();
            try
            {
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.Update, updateReq.appId.subclientId, updateReq, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            if (updateReq.indexingOptions == null)
                            {
                                updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                            }

                            // Both sub-requests copy appId, noCommit and opType from the incoming
                            // request, so either call behaves as if made with the original
                            // request's settings.
                            CVCentralIndexItemReq updateIndexReq = new CVCentralIndexItemReq();
                            updateIndexReq.appId = updateReq.appId;
                            updateIndexReq.noCommit = updateReq.noCommit;
                            updateIndexReq.opType = updateReq.opType;
                            updateIndexReq.indexingOptions = updateReq.indexingOptions;
                            CVCentralIndexItemReq updatePathReq = new CVCentralIndexItemReq();
                            updatePathReq.appId = updateReq.appId;
                            updatePathReq.noCommit = updateReq.noCommit;
                            updatePathReq.opType = updateReq.opType;
                            // Both sub-requests share the incoming request's IndexingOptions
                            // instance, so a change made through one is seen by the others.
                            updatePathReq.indexingOptions = updateReq.indexingOptions;

                            if (updateReq.indexItems != null)
                            {
                                updateIndexReq.indexItems = new List<CVCentralIndexItem>();
                                updatePathReq.indexItems = new List<CVCentralIndexItem>();
                                foreach (CVCentralIndexItem ci in updateReq.indexItems)
                                {
                                    // An item with a guid and no oldProperties counts as a move or
                                    // rename. Every other item, including an item without a guid,
                                    // goes to the index update.
                                    if (!string.IsNullOrEmpty(ci.guid) && ci.oldProperties == null)
                                    {
                                        updatePathReq.indexItems.Add(ci);
                                    }
                                    else
                                    {
                                        // This is logged at error level once for each item routed
                                        // to the index update.
                                        GlobalInitializer.getLogger().Error(sModuleName, "This is update index request");
                                        updateIndexReq.indexItems.Add(ci);
                                    }
                                }
                            }

                            // When indexItems is null, the null-conditional comparison is false,
                            // so nothing is moved.
                            if (updatePathReq?.indexItems?.Count > 0)
                            {
                                // Moves and renames run before the index update. An exception here
                                // skips the index update for the remaining items.
                                MoveOrRenameItems(updatePathReq);
                            }
                            
                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)updateReq.appId.subclientId, GetIndexServer(updateReq));
                            if (updateIndexReq != null && updateIndexReq.indexItems != null && updateIndexReq.indexItems.Count > 0)
                            {
                                // Setting this on the shared options also sets it on the caller's
                                // updateReq.indexingOptions. It is done after the moves, so
                                // MoveOrRenameItems ran with the original value.
                                updateIndexReq.indexingOptions.increaseTicks = false;
                                csc.UpdateIndex(updateIndexReq, true);
                            }
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (ExistingFilePathException ep)
                        {
                            // A path conflict is reported as 3020 on the existing response object.
                            resp.errorMessage = ep.Message;
                            resp.errorCode = 3020;
                            GlobalInitializer.getLogger().Error(sModuleName, ep.Message);
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            resp = new GenericResp { errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while UpdateItems!
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while UpdateItems!
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }

           
            return resp;

        }
        /// <summary>
        /// Runs MoveOrRenameItems on the whole request inside the update diagnostic scope. Unlike
        /// the other methods, it does not fill in default indexing options first.
        /// </summary>
        public GenericResp UpdatePath(CVCentralIndexItemReq updateReq)
        {
            string sModuleName = "SearchImpl:UpdatePath";
            GenericResp resp = new GenericResp();
            try
            {
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.Update, updateReq.appId.subclientId, updateReq, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            MoveOrRenameItems(updateReq);
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (ExistingFilePathException ep)
                        {
                            resp.errorMessage = ep.Message;
                            resp.errorCode = 3020;
                            GlobalInitializer.getLogger().Error(sModuleName, ep.Message);
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            resp = new GenericResp { errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while UpdatePath!
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while UpdatePath!
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }
        /// <summary>
        /// Inserts extent items into the central index under the shared scope. Its defaults differ
        /// from the backup-insert defaults.
        /// </summary>
        public GenericResp InsertExtents (CVCentralIndexItemReq insertReq)
        {
            string sModuleName = "SearchImpl:InsertExtents";
            GenericResp resp = new GenericResp();
            try
            {
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.InsertExtent, insertReq.appId.subclientId, insertReq, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            if(insertReq.indexingOptions == null)
                            {
                                // The extent defaults use COPY_FLAG_DEFAULT, keep the tick count
                                // unchanged and target BACKUP_EXTENT_CORE. They apply only when
                                // the caller supplied no options.
                                insertReq.indexingOptions = new IndexingOptions
                                {
                                    versionFlag = VersionFlags.COPY_FLAG_DEFAULT,
                                    increaseTicks = false,
                                    coreType = IndexCoreType.BACKUP_EXTENT_CORE
                                };
                            }

                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)insertReq.appId.subclientId, GetIndexServer(insertReq));
                            // The extra arguments false, true and null are passed through as they
                            // stand.
                            csc.InsertNewItems(insertReq, false, true, null);
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", insertReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            resp = new GenericResp { errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while InsertExtents!
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while InsertExtents!
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }

        /// <summary>
        /// Inserts backup items. The index server is chosen either by a recovery point from the
        /// request or by the request itself. Synthetic-full sends are rejected and must go through
        /// SubmitTransaction.
        /// </summary>
        public GenericResp InsertNewItems(CVCentralIndexItemReq insertReq, bool skipNonBackupMetadata = true)
        {
            string sModuleName = "SearchImpl:InsertNewItems";
            GenericResp resp = new GenericResp();
            try
            {
                // This overload is called without a mutex name or timeout, unlike the other write
                // operations in this file.
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.Backup, insertReq.appId.subclientId, insertReq, resp))
                {
                    {
                        try
                        {
                            if (insertReq != null && insertReq.opType == IndexOperationType.SENDINDEXEDITEMS_SYNTH_FULL)
                            {
                                // The ArgumentException is caught by the generic handler below, so
                                // the caller receives 3001 with this message.
                                throw new ArgumentException ("This API is not supported for Synthetic full, use SubmitTransaction instead!");
                            }
                            if (insertReq.indexingOptions == null)
                            {
                                // The backup defaults use BACKUP_CORE, increase ticks and keep
                                // history with COPY_FLAG_HISTORY.
                                insertReq.indexingOptions = new IndexingOptions
                                {
                                    coreType = IndexCoreType.BACKUP_CORE,
                                    increaseTicks = true,
                                    versionFlag = VersionFlags.COPY_FLAG_HISTORY,
                                };
                            }
                            int recoveryPointId = 0;
                            // A recovery point is used only when both set-flags are true and the
                            // id is positive. Otherwise recoveryPointId stays 0 and the else
                            // branch is taken.
                            if (insertReq.isrecoveryPointSet && insertReq.recoveryPoint.isrecoveryPointIdSet && insertReq.recoveryPoint.recoveryPointId > 0)
                            {
                                recoveryPointId = insertReq.recoveryPoint.recoveryPointId;
                            }
                            if (recoveryPointId > 0)
                            {
                                // Builds a one-entry server list carrying only the recovery point
                                // id, so GetIndexServer resolves the server from that id.
                                CIServers ciFixedServers = new CIServers
                                {
                                    listOfCIServer = new List<CIServer>
                                    {
                                        new CIServer
                                        {
                                            recoveryPointId = recoveryPointId,
                                        }
                                    }
                                };
                                CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)insertReq.appId.subclientId, GetIndexServer((int)insertReq.appId.subclientId, ciFixedServers));
                                // The second argument is true only when opType is neither
                                // LOGBACKUPOP nor START_TRANSACTION_SYNTH_FULL and
                                // skipNonBackupMetadata is true. For example, a LOGBACKUPOP
                                // request always passes false, whatever the parameter says.
                                csc.InsertNewItems(insertReq, (
                                    insertReq.opType != IndexOperationType.LOGBACKUPOP
                                    && !(insertReq.opType == IndexOperationType.START_TRANSACTION_SYNTH_FULL))
                                    && skipNonBackupMetadata);
                            }
                            else
                            {
                                // Without a recovery point, the server is resolved from the
                                // request alone, and the same flag rule as above applies.
                                CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)insertReq.appId.subclientId, GetIndexServer(insertReq));
                                csc.InsertNewItems(insertReq, (
                                     insertReq.opType != IndexOperationType.LOGBACKUPOP
                                     && !(insertReq.opType == IndexOperationType.START_TRANSACTION_SYNTH_FULL))
                                     && skipNonBackupMetadata);
                            }
                            
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", insertReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            resp = new GenericResp{ errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while InsertNewItems!
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while InsertNewItems!
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }

        /// <summary>
        /// Submits a transaction of indexed items. For synthetic-full sends it submits twice: once
        /// to the configured core and once to CURRENT_CORE. Failures are reported only as 3014 or
        /// 3001.
        /// </summary>
        public GenericResp SubmitTransaction(CVCentralIndexItemReq insertReq)
        {
            string sModuleName = "SearchImpl:SubmitTransaction";
            GenericResp resp = new GenericResp();
            try
            {   
                // For Transaction, backup job is identified with transaction id.
                string jobId = "Transaction_" + insertReq.transactionID;
                // This scope is keyed by the transaction, not by the shared prefix. For example,
                // transactionID 42 gives "Transaction_42", so transactions do not share the
                // "Mutex_Central_Index_" name.
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.Transaction, insertReq.appId.subclientId, insertReq, resp, jobId, 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            if (insertReq.indexingOptions == null)
                            {
                                insertReq.indexingOptions = new IndexingOptions
                                {
                                    coreType = IndexCoreType.BACKUP_CORE,
                                    increaseTicks = true,
                                    versionFlag = VersionFlags.COPY_FLAG_HISTORY,
                                };
                            }

                            // For Inline Synthetic FULL, we need to add items to both delta and Regular indexes.

                            insertReq.indexingOptions.versionFlag = insertReq.opType == IndexOperationType.SENDINDEXEDITEMS_SYNTH_FULL ?
                                                    VersionFlags.COPY_FLAG_DEFAULT : insertReq.indexingOptions.versionFlag;
                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)insertReq.appId.subclientId, GetIndexServer(insertReq));
                            csc.SubmitTransaction(insertReq);

                            if (insertReq.opType == IndexOperationType.SENDINDEXEDITEMS_SYNTH_FULL)
                            {
                                // The coreType change stays on the caller's options after the
                                // method returns.
                                insertReq.indexingOptions.coreType = IndexCoreType.CURRENT_CORE;
                                // The criteria is created again so that GetIndexServer is
                                // evaluated with the changed coreType.
                                csc = CentralIndexSearchCriteria.Create((int)insertReq.appId.subclientId, GetIndexServer(insertReq));
                                csc.SubmitTransaction(insertReq);
                            }
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", insertReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while SubmitTransaction!
                            resp.errorMessage = e.Message;
                            // There is no CustomException handler here, so a custom error is
                            // reported as 3001 with its message, not with its own code.
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while SubmitTransaction!
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }


        /// <summary>
        /// Hides the request's items through the criteria's HideItems under the shared scope. It
        /// has no CustomException handler, so every non-timeout failure becomes 3001.
        /// </summary>
        public GenericResp EraseItems(CVCentralIndexItemReq eraseReq)
        {
            GenericResp resp = new GenericResp();
            string sModuleName = "SearchImpl:EraseItems";
            try
            {
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.EraseDeleted, eraseReq.appId.subclientId, eraseReq, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            if(eraseReq.indexingOptions == null)
                            {
                                // The erase defaults use BACKUP_CORE, increase ticks and use
                                // COPY_FLAG_HIDE_ONLY. They apply only when the caller supplied no
                                // options.
                                eraseReq.indexingOptions = new IndexingOptions
                                {
                                    coreType = IndexCoreType.BACKUP_CORE,
                                    increaseTicks = true,
                                    versionFlag= VersionFlags.COPY_FLAG_HIDE_ONLY
                                };
                            }
                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)eraseReq.appId.subclientId, GetIndexServer(eraseReq));
                            csc.HideItems(eraseReq);
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", eraseReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while EraseItems!
                            resp = new GenericResp();
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while EraseItems!
                resp = new GenericResp();
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }

        /// <summary>
        /// Removes properties from the request's items through the criteria under the shared scope,
        /// filling in default options when none are given.
        /// </summary>
        public GenericResp DeleteProperties(CVCentralIndexItemReq updateReq)
        {
            GenericResp resp = new GenericResp();
            string sModuleName = "SearchImpl:DeleteProperties";
            try
            {
                using (MethodDiagFactory.CreateMethodDiag(sModuleName, EdgeOperationType.DeleteProperties, updateReq.appId.subclientId, updateReq, resp, "Mutex_Central_Index_", 30 * 60 * 1000))
                {
                    {
                        try
                        {
                            if(updateReq.indexingOptions == null)
                            {
                                updateReq.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                            }

                            CentralIndexSearchCriteria csc = CentralIndexSearchCriteria.Create((int)updateReq.appId.subclientId, GetIndexServer(updateReq));
                            // The request is forwarded as is, so the items and properties to
                            // remove are whatever the caller put in it.
                            csc.DeleteProperties(updateReq);
                        }
                        catch (TimeoutException)
                        {
                            GlobalInitializer.getLogger().Error(sModuleName, "Mutex timeout for subclient:{0}", updateReq.appId.subclientId);
                            resp = new GenericResp();
                            resp.errorCode = 3014;
                            resp.errorMessage = "Another operation is in process for this subclient";
                        }
                        catch (DM2WebLib.CustomException ce)
                        {
                            resp = new GenericResp { errorCode = ce.ErrorCode, errorMessage = ce.Message };
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)ce);
                        }
                        catch (Exception e)
                        {
                            // Unexcepted error occured while DeleteProperties!
                            resp = new GenericResp();
                            resp.errorMessage = e.Message;
                            resp.errorCode = 3001;
                            GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Unexcepted error occured while DeleteProperties!
                resp = new GenericResp();
                resp.errorMessage = e.Message;
                resp.errorCode = 3001;
                GlobalInitializer.getLogger().logException(sModuleName, (Exception)e);
            }
            return resp;

        }
    }
}
