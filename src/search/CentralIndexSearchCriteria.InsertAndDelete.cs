/*
 * Builds index update requests that insert new files and folders, soft-delete items and restore
 * soft-deleted ones. InsertDocuments handles folders first and then files. It gives each path a
 * content ID through the shared guidMap and gets parent IDs from GetParentGUID, which can register
 * placeholder folders in that map. All new documents go out in one insert, and files already in
 * guidMap that carry custom properties are passed to InsertNewItems. DeleteItems and
 * RestoreDeletedItems collect atomic update strings in a set, add a recursive child update for
 * folders and submit everything in a single call at the end. BuildCustomQuery turns name/value
 * metadata into plain or atomic field updates.
 */
using DM2WebLib;
using DM2ContentIndexingMsg;
using System;
using System.Collections.Generic;
using Pelvevel.InfoRetrieval;
using System.Linq;
using System.Text;

namespace com.pelvevel.biz.search
{
    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        /// <summary>
        /// Folders are processed before files so that a file whose folder is also in listFolders
        /// finds that folder's ID in guidMap. A child listed before its parent still works, because
        /// GetParentGUID registers the parent and the later folder pass reuses that entry. New
        /// documents are appended to one buffer and sent in a single insert. Existing files with
        /// custom properties are gathered into updateItemReq and sent afterwards.
        /// </summary>
        public void InsertDocuments(List<string> listFiles, List<string> listFolders, Dictionary<string, AppMsg.NameValueMaps> customProperties, string clientId,
            bool commit, bool pathBasedGuid, AppMsg.IndexingOptions indexingOptions, AppMsg.IndexOperationType opType, Dictionary<string, string> externalfileGUIDs)
        {
            string methodName = "CentralIndexSearchCriteria:InsertDocuments";
            // The same permissions list is passed to every CanUserUpload call made during this
            // request.
            List<string> permissions = new List<string>();
            // Holds one update document per new folder or file; the combined text is wrapped by
            // BuildFinalUpdateQuery before it is submitted.
            StringBuilder sb = new StringBuilder();
            if (listFolders != null && listFolders.Count > 0)
            {
                Logger.DebugLvl(methodName, 2, "New folders to insert:{0}", listFolders.Count);
                foreach (string folder in listFolders)
                {
                    string cid = string.Empty;
                    // A folder already present in guidMap keeps its DocumentID, yet a full
                    // document is still written for it. Files behave differently: a known file is
                    // never re-inserted.
                    if (!guidMap.ContainsKey(folder))
                    {
                        // With pathBasedGuid the ID comes from the path through GetHashCode;
                        // otherwise it is a new random GUID. Parents created by GetParentGUID
                        // always get a random ID, even when pathBasedGuid is set.
                        cid = pathBasedGuid ? CreateGUID(folder) : CreateGUID();
                        guidMap[folder] = new IndexItem(null, (int)AppMsg.DataType.DATATYPE_FOLDER, false, false, cid);
                    }
                    else
                    {
                        cid = guidMap[folder].DocumentID;
                    }
                    // GetParentGUID may add an entry for the parent folder to guidMap as a side
                    // effect.
                    string parentGuid = this.GetParentGUID(folder);
                    if (indexingOptions != null && indexingOptions.checkPermission)
                    {
                        CanUserUpload(parentGuid, permissions);
                    }
                    List<string> fieldList = new List<string>();
                    fieldList.Add(QueryLayer.BuildUpdateQuery("CONTENTID", cid));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("APPID", apid.ToString()));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("DATA_TYPE", ((int)AppMsg.DataType.DATATYPE_FOLDER).ToString()));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("FILE_FOLDER", folder));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("PARENT_GUID", parentGuid));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("CI_URL", folder));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("FILE_NAME", pathImpl.GetFileName(folder)));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE));
                    fieldList.Add(QueryLayer.BuildUpdateQuery("TRANS_CLIENT_ID", clientId));
                    AppMsg.NameValueMaps metadata = null;
                    if (customProperties != null && customProperties.ContainsKey(folder))
                    {
                        metadata = customProperties[folder];
                    }
                    // EnsureTurboGuid writes CV_TURBO_GUID into the same NameValueMaps object held
                    // in customProperties. It must run before BuildCustomQueryList below, or the
                    // turbo GUID would not be written into the document.
                    if (indexingOptions.versionFlag == AppMsg.VersionFlags.VersionEnabled)
                    {
                        EnsureTurboGuid(cid, metadata);
                    }
                    fieldList.Add(QueryLayer.BuildUpdateQuery("DATE_ADDED", Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now).ToString()));
                    // Items whose parent is the sync root get AFILEID set to "0".
                    if (parentGuid == Constants.SYNC_ROOT_GUID)
                    {
                        fieldList.Add(QueryLayer.BuildUpdateQuery("AFILEID", "0"));
                    }
                    // Caller-supplied fields are appended after the standard fields.
                    // BuildCustomQueryList skips structural names such as DATA_TYPE or CI_URL, so
                    // the values set above are not repeated from metadata.
                    if (customProperties != null && customProperties.ContainsKey(folder))
                    {
                        fieldList.AddRange(BuildCustomQueryList(folder, customProperties));
                    }
                    // IS_VISIBLE and INHERIT_FROM_PARENT default to TRUE_STRING only when the
                    // caller's properties do not supply them.
                    if (CentralIndexHelper.getProp(metadata, "IS_VISIBLE", null) == null)
                    {
                        fieldList.Add(QueryLayer.BuildUpdateQuery("IS_VISIBLE", TRUE_STRING));
                    }
                    if (CentralIndexHelper.getProp(metadata, "INHERIT_FROM_PARENT", null) == null)
                    {
                        fieldList.Add(QueryLayer.BuildUpdateQuery("INHERIT_FROM_PARENT", TRUE_STRING));
                    }

                    // One folder's field list becomes one document in the batch.
                    sb.Append(QueryLayer.BuildUpdateQuery(fieldList));
                }
            }
            // Created only when the first existing file with custom properties is found, so it
            // stays null when there is nothing to modify.
            AppMsg.CVCentralIndexItemReq updateItemReq = null;
            if (listFiles != null && listFiles.Count > 0)
            {
                Logger.DebugLvl(methodName, 2, "New files to insert:{0}", listFiles.Count);
                int externalfilecount = externalfileGUIDs?.Count ?? 0;
                foreach (string file in listFiles)
                {
                    // A file already known in guidMap is never re-inserted. It is modified only if
                    // it has custom name/values; otherwise it is skipped without logging.
                    if (!guidMap.ContainsKey(file))
                    {
                        string cid = string.Empty;
                        // A caller-supplied external GUID wins. If the lookup fails, TryGetValue
                        // resets cid, and a new ID is generated instead.
                        if (externalfilecount == 0 || !externalfileGUIDs.TryGetValue(file, out cid))
                        {
                            cid = pathBasedGuid ? CreateGUID(file) : CreateGUID();
                        }
                        guidMap[file] = new IndexItem(null, (int)AppMsg.DataType.DATATYPE_FILE, false, false, cid);

                        string parentGuid = this.GetParentGUID(file);
                        if (indexingOptions != null && indexingOptions.checkPermission)
                        {
                            CanUserUpload(parentGuid, permissions);
                        }
                        List<string> fieldList = new List<string>();

                        fieldList.Add(QueryLayer.BuildUpdateQuery("CONTENTID", cid));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("APPID", apid.ToString()));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("DATA_TYPE", ((int)AppMsg.DataType.DATATYPE_FILE).ToString()));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("PARENT_GUID", parentGuid));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("CI_URL", file));
                        // For files FILE_FOLDER is the containing directory, whereas for folders
                        // it is the folder's own path.
                        fieldList.Add(QueryLayer.BuildUpdateQuery("FILE_FOLDER", pathImpl.GetDirectoryName(file)));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("TRANS_CLIENT_ID", clientId));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("FILE_NAME", pathImpl.GetFileName(file)));
                        fieldList.Add(QueryLayer.BuildUpdateQuery("DATE_ADDED", Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now).ToString()));

                        AppMsg.NameValueMaps metadata = null;
                        if (customProperties != null && customProperties.ContainsKey(file))
                        {
                            metadata = customProperties[file];
                        }
                        if (indexingOptions.versionFlag == AppMsg.VersionFlags.VersionEnabled)
                        {
                            EnsureTurboGuid(cid, metadata);
                        }

                        // Adding Custom Fields
                        if (metadata != null)
                        {
                            // Runs only when the file has its own metadata entry. Structural
                            // fields in it are skipped because BuildCustomQueryList passes
                            // skipNonBackupMetadata as true.
                            fieldList.AddRange(BuildCustomQueryList(file, customProperties));
                        }

                        // Files get no IS_VISIBLE default, unlike folders; only
                        // INHERIT_FROM_PARENT is defaulted.
                        if (CentralIndexHelper.getProp(metadata, "INHERIT_FROM_PARENT", null) == null)
                        {
                            fieldList.Add(QueryLayer.BuildUpdateQuery("INHERIT_FROM_PARENT", TRUE_STRING));
                        }

                        sb.Append(QueryLayer.BuildUpdateQuery(fieldList));
                    }
                    else if (customProperties != null && customProperties.ContainsKey(file) && customProperties[file].nameValues != null)
                    {
                        // For an existing file, permission is checked against the file's own
                        // DocumentID rather than its parent's ID.
                        if (indexingOptions != null && indexingOptions.checkPermission)
                        {
                            CanUserUpload(guidMap[file].DocumentID, permissions);
                        }
                        if (updateItemReq == null)
                        {
                            updateItemReq = new AppMsg.CVCentralIndexItemReq
                            {
                                indexingOptions = indexingOptions,
                                opType = opType
                            };
                        }
                        // These adds change the caller's NameValueMaps in place, so the caller's
                        // dictionary holds CONTENTID, DATE_ADDED and any APPID or turbo GUID after
                        // the call. The item is identified to InsertNewItems only through this
                        // CONTENTID entry, because no guid is set on it.
                        customProperties[file].nameValues.Add(new AppMsg.NameValueMap { name = "CONTENTID", value = guidMap[file].DocumentID });
                        // APPID is added only in cloud mode and only when the caller did not
                        // already supply one.
                        if (IsCloudMode && CentralIndexHelper.getProp(customProperties[file], "APPID", null) == null)
                        {
                            customProperties[file].nameValues.Add(new AppMsg.NameValueMap { name = "APPID", value = apid.ToString() });

                        }
                        // For existing files the turbo GUID depends on cloud mode, whereas new
                        // items depend on the version flag.
                        if (IsCloudMode)
                        {
                            EnsureTurboGuid(guidMap[file].DocumentID, customProperties[file]);
                        }
                        customProperties[file].nameValues.Add(new AppMsg.NameValueMap { name = "DATE_ADDED", value = Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now).ToString() });

                        AppMsg.CVCentralIndexItem item = new AppMsg.CVCentralIndexItem();
                        item.customProperties = customProperties[file];
                        if (updateItemReq.indexItems == null)
                        {
                            updateItemReq.indexItems = new List<AppMsg.CVCentralIndexItem>();
                        }
                        updateItemReq.indexItems.Add(item);
                    }

                }
            }

            string query = sb.ToString();
            // A run where every file was already known and no folders were given produces an empty
            // buffer, so no insert call is made.
            if (!string.IsNullOrWhiteSpace(query))
            {
                query = QueryLayer.BuildFinalUpdateQuery(query);
                // The versioning flag and whether the operation is an ADD are forwarded to
                // SubmitInsertQuery.
                SubmitInsertQuery(query, true, indexingOptions.versionFlag == AppMsg.VersionFlags.VersionEnabled, true, opType == AppMsg.IndexOperationType.ADD);
            }
            else
            {
                Logger.DebugLvl(methodName, 2, "No new items to insert");
            }

            // Modifications to existing files are sent only for ADD_OR_MODIFY or OVERWRITE update
            // types. For any other type they are dropped, even though customProperties has already
            // been changed above.
            if (indexingOptions.updateType == AppMsg.IndexUpdateType.UPDATETYPE_ADD_OR_MODIFY || indexingOptions.updateType == AppMsg.IndexUpdateType.UPDATETYPE_OVERWRITE)
            {
                if (updateItemReq != null && updateItemReq.indexItems != null)
                {
                    Logger.DebugLvl(methodName, 2, "Existing items to modify:{0}", updateItemReq.indexItems.Count);
                    InsertNewItems(updateItemReq, true, true);

                }
            }
        }

        /// <summary>
        /// Adds CV_TURBO_GUID when it is missing. With null props, a random GUID is made without
        /// the cloud key. With props lacking the field, GenerateturboGUID is used when both
        /// MODIFIEDTIME and SIZEINKB are present, and a random GUID otherwise. When the field
        /// already exists, nothing is added. int.Parse throws on non-numeric text or on
        /// MODIFIEDTIME above 2147483647, and long.Parse throws on bad SIZEINKB.
        /// </summary>
        private void EnsureTurboGuid(string folderGuid, AppMsg.NameValueMaps folderProps)
        {
            string turboGuid = null;
            if (folderProps == null)
                turboGuid = this.CreateGUID(null, false);
            else if (CentralIndexHelper.getProp(folderProps, "CV_TURBO_GUID", (string)null) == null)
            {
                string modifiedtime = CentralIndexHelper.getProp(folderProps, "MODIFIEDTIME", (string)null);
                string size = CentralIndexHelper.getProp(folderProps, "SIZEINKB", (string)null);
                if (size != null && modifiedtime != null)
                    turboGuid = Utilities.GenerateturboGUID(folderGuid, int.Parse(modifiedtime), long.Parse(size));
                else
                    turboGuid = this.CreateGUID(null, false);
            }
            if (turboGuid == null)
                return;
            folderProps = folderProps == null ? new AppMsg.NameValueMaps() : folderProps;
            // A props object with no nameValues list gets an empty list before the turbo GUID is
            // appended.
            folderProps.nameValues = folderProps.nameValues == null ? new List<AppMsg.NameValueMap>() : folderProps.nameValues;
            folderProps.nameValues.Add(new AppMsg.NameValueMap()
            {
                name = "CV_TURBO_GUID",
                value = turboGuid
            });
        }


        /// <summary>
        /// The cloud key is forced off when the client type for apid is Backup. A non-empty hashKey
        /// gives an ID from GetHashCode(hashKey). Otherwise a fresh GUID is used in "N" form: 32
        /// hex digits with no hyphens. FormatGuid then applies the final formatting with or without
        /// the cloud key.
        /// </summary>
        private string CreateGUID(string hashKey = null, bool useCloudKey = true)
        {
            if (useCloudKey && this.GetIndexingClientType(this.apid) == IndexingClientType.Backup)
                useCloudKey = false;
            string guid = null;
            if (!string.IsNullOrEmpty(hashKey))
                guid = this.GetHashCode(hashKey);
            else
                guid = Guid.NewGuid().ToString("N");

            return FormatGuid(guid, useCloudKey);
        }

        /// <summary>
        /// Returns an empty list when the path has no entry in customProperties. Structural fields
        /// are always skipped here, because the insert code sets them itself.
        /// </summary>
        private List<string> BuildCustomQueryList(string s, Dictionary<string, AppMsg.NameValueMaps> customProperties)
        {
            List<string> cusProps = new List<string>();
            if (customProperties != null && customProperties.ContainsKey(s))
            {
                cusProps = BuildCustomQuery(customProperties[s], true);
            }
            return cusProps;
        }

        /// <summary>
        /// SET maps to Set and REMOVE to Remove. ADD, REMOVE_ALL and any unlisted value map to Add.
        /// BuildCustomQuery pairs REMOVE_ALL with a null value, so that case still clears the
        /// field.
        /// </summary>
        private OperationType GetOperationType(AppMsg.ListOperationType opType)
        {
            switch (opType)
            {
                case AppMsg.ListOperationType.SET:
                    {
                        return OperationType.Set;
                    }
                case AppMsg.ListOperationType.ADD:
                case AppMsg.ListOperationType.REMOVE_ALL:
                    {
                        return OperationType.Add;
                    }
                case AppMsg.ListOperationType.REMOVE:
                    {
                        return OperationType.Remove;
                    }
            }
            return OperationType.Add;
        }

        //Build custom query for file properties
        protected List<string> BuildCustomQuery(AppMsg.NameValueMaps customProps, bool skipNonBackupMetadata, bool isAtomic = true)
        {
            // If customProps is non-null, its nameValues must also be non-null, since the loop
            // enumerates it directly.
            List<string> attrData = new List<string>();

            if (customProps != null)
            {
                AppMsg.ListOperationType opType = customProps.opType;
                foreach (AppMsg.NameValueMap map in customProps.nameValues)
                {
                    bool isBackupMetadata = true;
                    bool atomicUpdate = isAtomic;
                    // Primary keys and routing fields are always written as plain set updates. In
                    // cloud mode, both spellings of the turbo GUID field are too. Because && binds
                    // tighter than ||, IsCloudMode limits only the turbo GUID names.
                    if (QueryLayer.PrimaryKeys.Contains(map.name) || IsRoutingField(map.name) || IsCloudMode && (map.name == "CV_TURBO_GUID" || map.name == "cvturboguid"))
                    {
                        atomicUpdate = false;
                    }
                    switch (map.name)
                    {
                        case "DATA_TYPE":
                        case "FILE_FOLDER":
                        case "PARENT_GUID":
                        case "CI_URL":
                        case "FAST_URL":
                        case "FILE_NAME":
                        case "CISTATE":
                        case "datatype":
                        case "filefolder":
                        case "parentguid":
                        case "url":
                        case "conv":
                        case "cistate":
                            // Structural fields, in upper- and lower-case forms, are dropped when
                            // skipNonBackupMetadata is true. DeleteItems passes false to keep
                            // them, and the insert path passes true.
                            isBackupMetadata = !skipNonBackupMetadata;
                            break;
                        case AppMsg.MetaDataComponents.FILE_ACCESSEDTIME:
                        case AppMsg.MetaDataComponents.FILE_CREATEDTIME:
                        case AppMsg.MetaDataComponents.MODIFIEDTIME:
                        case AppMsg.MetaDataComponents.CACHING_TIME:
                        case AppMsg.MetaDataComponents.VTIME_SEC:
                        case AppMsg.MetaDataComponents.FILE_CHANGE_TIME:
                        case AppMsg.MetaDataComponents.EXTRACTING_AT:
                        case AppMsg.MetaDataComponents.EXPIRY_DATE:
                        case AppMsg.MetaDataComponents.BACKUPTIME:

                            // Outside cloud mode, time fields are converted from Unix time to the
                            // Solr date form by overwriting map.value, which changes the caller's
                            // object. Only value is converted; if the values list is non-empty,
                            // its entries are written unconverted.
                            if (!IsCloudMode)
                            {
                                map.value = Pelvevel.Utils.Helpers.ConvertUnixTimeToSOLRDateTime(map.value);
                            }
                            break;
                    }
                    if (isBackupMetadata)
                    {
                        List<string> values = map.values;
                        // A map with no values list falls back to its single value, so every field
                        // writes at least one entry, even a null one.
                        if (values == null || values.Count == 0)
                        {
                            values = new List<string> { map.value };
                        }
                        if (atomicUpdate)
                        {
                            foreach (string value in values)
                            {
                                // One atomic update is made per value. For REMOVE_ALL the value is
                                // replaced with null and the operation becomes Add, as
                                // GetOperationType maps it.
                                string fieldValue = opType == AppMsg.ListOperationType.REMOVE_ALL ? null : value;
                                attrData.Add(QueryLayer.BuildAtomicUpdateQuery(map.name, fieldValue, string.Empty, GetOperationType(opType)));
                            }
                        }
                        else
                        {
                            foreach (string value in values)
                            {
                                attrData.Add(QueryLayer.BuildUpdateQuery(map.name, value));
                            }
                        }
                    }
                }
            }
            return attrData;
        }

        /// <summary>
        /// An empty parent, "/" or "\\" resolves to SYNC_ROOT_GUID. Any other parent reuses its
        /// guidMap ID or gets a new random ID, which is registered as a folder so later siblings
        /// share it. For example, if GetDirectoryName of a file returns "/a" and "/a" is unknown,
        /// "/a" is added to guidMap with a new ID. "/a" itself then resolves to the root when its
        /// directory is "/".
        /// </summary>
        private string GetParentGUID(string path)
        {
            string parentGuid = string.Empty;

            string parent = pathImpl.GetDirectoryName(path);
            if (string.IsNullOrWhiteSpace(parent) || parent == "/" || parent == "\\")
            {
                parentGuid = Constants.SYNC_ROOT_GUID;
            }
            else
            {
                if (guidMap.ContainsKey(parent))
                {
                    parentGuid = guidMap[parent].DocumentID;
                }
                else
                {
                    parentGuid = CreateGUID();
                    guidMap[parent] = new IndexItem(null, (int)AppMsg.DataType.DATATYPE_FOLDER, false, false, parentGuid);
                }
            }

            return parentGuid;
        }

        /// <summary>
        /// Each item must have a guid, or the whole request throws before anything is submitted. An
        /// item is restored only if it matches the deletion query and no live item occupies the
        /// same folder and name. Its parents are restored first. Its state is then set back to
        /// success with the deletion seed cleared, and folders also restore children deleted in the
        /// same operation. All updates go out in one submit after the loop.
        /// </summary>
        public void RestoreDeletedItems(AppMsg.CVCentralIndexItemReq req)
        {
            string methodName = "CentralIndexSearchCriteria:RestoreDeletedItems";

            // The set collapses identical update strings, for example when the same guid appears
            // twice in the request.
            var maps = new HashSet<string>();
            foreach (var item in req.indexItems)
            {
                var query = string.Empty;
                if (string.IsNullOrWhiteSpace(item.guid))
                {
                    throw new Exception("GUID is missing");
                }

                else
                {
                    List<string> fieldsToReturn = new List<string>();
                    fieldsToReturn.Add(AppMsg.MetaDataComponents.CISTATE);
                    fieldsToReturn.Add(AppMsg.MetaDataComponents.FILE_FOLDER);
                    fieldsToReturn.Add(AppMsg.MetaDataComponents.FILE_NAME);
                    fieldsToReturn.Add(AppMsg.MetaDataComponents.PARENT_GUID);
                    fieldsToReturn.Add(AppMsg.MetaDataComponents.CI_URL);


                    // A null result means the guid did not match the deletion query, so the item
                    // is skipped with a log entry rather than treated as an error.
                    var result = GetItemProperties(item.guid, fieldsToReturn, BuildDeletionQuery());
                    if (result == null)
                    {
                        Logger.DebugLvl(methodName, 1, "This is not a deleted item:{0}", item.guid);
                        continue;
                    }

                    var conditions = new List<string>();
                    conditions.Add(QueryLayer.BuildQuery(AppMsg.MetaDataComponents.FILE_FOLDER_SORT, pathImpl.FormatPath(result.folderPath), Pelvevel.InfoRetrieval.QueryOperator.Or));
                    conditions.Add(QueryLayer.BuildQuery(AppMsg.MetaDataComponents.FILE_NAME_STRING, pathImpl.FormatPath(result.fileName), Pelvevel.InfoRetrieval.QueryOperator.Or));
                    conditions.Add(QueryLayer.BuildQuery(AppMsg.MetaDataComponents.CISTATE, Constants.CI_STATE_SUCCESS_EDGE, Pelvevel.InfoRetrieval.QueryOperator.Or));


                    var result2 = GetItemProperties(null, fieldsToReturn, QueryLayer.BuildQuery(conditions, Pelvevel.InfoRetrieval.QueryOperator.And));

                    if (result2 != null)
                    {
                        Logger.DebugLvl(methodName, 1, "Can not restore {0} as there is an existing item with this path:{1}", item.guid, result.filePath);
                        // Throwing here abandons the whole request, including items already
                        // handled earlier in the loop, because nothing has been submitted yet.
                        throw new ExistingFilePathException(string.Format("Can not restore as there is an existing item with this path:{0}", result.filePath));
                    }

                    // Parents are restored before this item's update is queued, so the item does
                    // not come back under a deleted folder.
                    RestoreDeletedParents(null, item.guid);

                    query = QueryLayer.BuildQuery(AppMsg.MetaDataComponents.CONTENTID, item.guid, Pelvevel.InfoRetrieval.QueryOperator.Or);

                    List<string> fieldList = new List<string>();
                    fieldList.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.CISTATE, Constants.CI_STATE_SUCCESS_EDGE, string.Empty));
                    fieldList.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.DELETION_SEED, "0", string.Empty));

                    if (IsCloudMode)
                    {
                        fieldList.Add(QueryLayer.BuildUpdateQuery(AppMsg.MetaDataComponents.APPID, apid.ToString()));
                    }

                    maps.Add(QueryLayer.BuildAtomicUpdateQuery(fieldList, query, false));

                    if (item.datatype == (int)AppMsg.DataType.DATATYPE_FOLDER)
                    {

                        // DeleteItems stamps a folder and its recursively deleted children with
                        // one shared seed. Matching on it restores only children deleted by that
                        // same operation, not ones deleted separately earlier under another seed.
                        var deletionSeed = RetrieveCustomField(AppMsg.UIFields.DELETION_SEED, item.guid);
                        var query1 = QueryLayer.BuildQuery(AppMsg.MetaDataComponents.PARENT_GUID, item.guid, Pelvevel.InfoRetrieval.QueryOperator.Or);
                        var query2 = QueryLayer.BuildQuery(AppMsg.UIFields.DELETION_SEED, deletionSeed, Pelvevel.InfoRetrieval.QueryOperator.Or);

                        List<string> fieldList2 = new List<string>();
                        fieldList2.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.CISTATE, Constants.CI_STATE_SUCCESS_EDGE, string.Empty));
                        fieldList2.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.DELETION_SEED, "0", string.Empty));
                        if (IsCloudMode)
                        {
                            fieldList2.Add(QueryLayer.BuildUpdateQuery(AppMsg.MetaDataComponents.APPID, apid.ToString()));
                        }

                        maps.Add(QueryLayer.BuildRecursiveUpdateQuery(fieldList2, query1, query2, false));

                    }
                }
            }
            string query3 = QueryLayer.BuildFinalAtomicUpdateQuery(maps.ToList());

            // Commit is always requested here, unlike DeleteItems, which honours noCommit.
            SubmitUpdateQuery(query3, true, req.indexingOptions.versionFlag, Pelvevel.InfoRetrieval.Constants.EdgeOperationName.RESTORE_ITEM);
        }

        /// <summary>
        /// ANDs one match clause per old property, for example NAME=x AND SIZE=y. Returns an empty
        /// string when oldProperties is null. nameValues must be non-null, as DeleteItems checks
        /// before calling.
        /// </summary>
        protected string BuildMatchQueryFromOldProperties(AppMsg.NameValueMaps oldProperties)
        {
            string oldPropQuery = string.Empty;
            if (oldProperties != null)
            {
                List<string> queryList = new List<string>();
                foreach (var item in oldProperties.nameValues)
                {
                    queryList.Add(BuildMatchQuery(item.name, item.value));
                }
                oldPropQuery = QueryLayer.BuildQuery(queryList, Pelvevel.InfoRetrieval.QueryOperator.And);
            }

            return oldPropQuery;
        }

        private string BuildMatchQuery(string field, string value)
        {
            string query = string.Empty;
            FieldValue fieldValue = new FieldValue { field = field, fieldValues = new Value { values = new List<string> { value } } };

            // Default fields use a plain OR term. CI state, data type and other grouped fields go
            // through their special builders, which need the field and value wrapped in
            // fieldValue.
            var groupType = GetGroupType(field);
            switch (groupType)
            {
                case GroupType.Default:
                    {
                        query = QueryLayer.BuildQuery(field, value, Pelvevel.InfoRetrieval.QueryOperator.Or);
                        break;
                    }
                case GroupType.CIStateFilter:
                    {
                        query = BuildCIStateFilter(fieldValue, Pelvevel.InfoRetrieval.QueryOperator.And);
                        break;
                    }
                case GroupType.DataTypeFilter:
                    {
                        query = BuildDataTypeFilter(fieldValue, Pelvevel.InfoRetrieval.QueryOperator.And);
                        break;
                    }
                default:
                    {
                        query = BuildSpecialCriteria(groupType, fieldValue, Pelvevel.InfoRetrieval.QueryOperator.And);
                        break;
                    }
            }

            return query;
        }

        /// <summary>
        /// Soft-deletes each item, matched either by guid or by an AND of its old properties, and
        /// always excludes the root folder. Repeated guids are skipped, but items matched by old
        /// properties are never deduplicated. Each item gets a fresh deletion seed that is shared
        /// with its recursive child update, which RestoreDeletedItems later relies on.
        /// Temp-suffixed paths are renamed through UpdatePath before the single soft-delete submit.
        /// </summary>
        public virtual void DeleteItems(AppMsg.CVCentralIndexItemReq req)
        {
            AppMsg.CVCentralIndexItemReq fileNoItemListToBeUpdated = new AppMsg.CVCentralIndexItemReq
            {
                indexingOptions = req.indexingOptions,
                appId = req.appId
            };

            List<string> guids = new List<string>();
            var maps = new HashSet<string>();
            foreach (var item in req.indexItems)
            {
                var query = string.Empty;
                List<string> criteriaList = new List<string>();
                if (string.IsNullOrWhiteSpace(item.guid))
                {
                    if (item.oldProperties == null || item.oldProperties.nameValues == null || item.oldProperties.nameValues.Count == 0)
                    {
                        // With no guid, at least one old property is needed; otherwise the update
                        // would have no match query.
                        throw new Exception("GUID and old propertis are missing");
                    }
                    criteriaList.Add(BuildMatchQueryFromOldProperties(item.oldProperties));
                }
                else if (!guids.Contains(item.guid))
                {
                    criteriaList.Add(QueryLayer.BuildQuery(AppMsg.MetaDataComponents.CONTENTID, item.guid, Pelvevel.InfoRetrieval.QueryOperator.Or));
                    guids.Add(item.guid);
                }
                else
                {
                    Logger.DebugLvl("CentralIndexSearchCriteria:DeleteItems", 2, "Ignoring this item [{0}] as same guid has already been added", item.guid);
                    continue;
                }

                if (criteriaList.Count > 0)
                {
                    criteriaList.Add(BuildExcludeRootFolderQuery());
                    query = QueryLayer.BuildQuery(criteriaList, Pelvevel.InfoRetrieval.QueryOperator.And);
                }
                else
                {
                    throw new Exception("Matching query is missing");
                }

                // Permission is checked against the final match query, so the check covers exactly
                // the items this update would touch.
                if (req.indexingOptions.checkPermission)
                {
                    CanUserEdit(new PermissionInput { query = query, permType = PermissionCheckType.Item });
                }

                // A new seed is made per item, not per request, so restoring one folder cannot
                // restore items deleted in other requests or in other items of the same request.
                string deletionSeed = System.Guid.NewGuid().ToString("N");

                List<string> fieldList = new List<string>();
                // CISTATE and DATE_DELETED are set on the item through addProp instead of being
                // appended to fieldList. Both calls come before item.customProperties is read
                // below.
                CentralIndexHelper.addProp(item, AppMsg.MetaDataComponents.CISTATE, Constants.CI_STATE_SOFT_DELETED, false);

                fieldList.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.TRANS_CLIENT_ID, item.tranClientId.ToString(), string.Empty));
                fieldList.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.DELETION_SEED, deletionSeed, string.Empty));

                if (IsCloudMode)
                {
                    fieldList.Add(QueryLayer.BuildUpdateQuery(AppMsg.MetaDataComponents.APPID, apid.ToString()));
                }

                CentralIndexHelper.addProp(item, AppMsg.MetaDataComponents.DATE_DELETED, GetDateTimeDeleted(item), false);

                if (item.customProperties != null && item.customProperties.nameValues != null && item.customProperties.nameValues.Count > 0)
                {
                    // Passing false keeps structural fields, so caller-supplied values such as
                    // FILE_FOLDER are written into the soft-delete update.
                    fieldList.AddRange(BuildCustomQuery(item.customProperties, false));
                }

                maps.Add(QueryLayer.BuildAtomicUpdateQuery(fieldList, query, false));

                if (!string.IsNullOrEmpty(item.itemPath))
                {
                    AppMsg.CVCentralIndexItem dummyItem = null;
                    // The folder suffix is checked first, so a path containing both suffixes is
                    // renamed as a folder. The renamed entry keeps the same guid.
                    if (item.itemPath.Contains(Constants.TEMP_FOLDER_SUFFIX))
                    {
                        dummyItem = new AppMsg.CVCentralIndexItem()
                        {
                            itemPath = item.itemPath.Replace(Constants.TEMP_FOLDER_SUFFIX, string.Empty),
                            datatype = (int)AppMsg.DataType.DATATYPE_FOLDER,
                            guid = item.guid
                        };
                    }
                    else if (item.itemPath.Contains(Constants.TEMP_FILE_SUFFIX))
                    {
                        dummyItem = new AppMsg.CVCentralIndexItem()
                        {
                            itemPath = item.itemPath.Replace(Constants.TEMP_FILE_SUFFIX, string.Empty),
                            datatype = (int)AppMsg.DataType.DATATYPE_FILE,
                            guid = item.guid
                        };
                    }

                    if (dummyItem != null)
                    {
                        if (fileNoItemListToBeUpdated.indexItems == null)
                        {
                            fileNoItemListToBeUpdated.indexItems = new List<AppMsg.CVCentralIndexItem>();
                        }

                        fileNoItemListToBeUpdated.indexItems.Add(dummyItem);
                    }
                }

                // The recursive update targets only the folder's direct children by PARENT_GUID
                // that are still in the success state. It gives them the recursive soft-delete
                // state and the same seed as the folder.
                if (item.datatype == (int)AppMsg.DataType.DATATYPE_FOLDER)
                {
                    var query1 = QueryLayer.BuildQuery(AppMsg.MetaDataComponents.PARENT_GUID, item.guid, Pelvevel.InfoRetrieval.QueryOperator.Or);
                    var query2 = QueryLayer.BuildQuery(AppMsg.MetaDataComponents.CISTATE, Constants.CI_STATE_SUCCESS_EDGE, Pelvevel.InfoRetrieval.QueryOperator.Or);

                    List<string> fieldList2 = new List<string>();
                    fieldList2.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.CISTATE, Constants.CI_STATE_RECURSIVE_SOFT_DELETED, string.Empty));
                    fieldList2.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.TRANS_CLIENT_ID, item.tranClientId.ToString(), string.Empty));
                    fieldList2.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.DELETION_SEED, deletionSeed, string.Empty));
                    fieldList2.Add(QueryLayer.BuildAtomicUpdateQuery(AppMsg.MetaDataComponents.DATE_DELETED, GetDateTimeDeleted(item), string.Empty));

                    if (IsCloudMode)
                    {
                        fieldList2.Add(QueryLayer.BuildUpdateQuery(AppMsg.MetaDataComponents.APPID, apid.ToString()));
                    }

                    // The comparison is lifted to nullable, so a missing req or indexingOptions
                    // counts as not disabled.
                    if (req?.indexingOptions?.versionFlag != AppMsg.VersionFlags.VersionDisable)
                    {
                        Tuple<string, string> uniqueKeyForVersion = GetUniqueKeyForVersion(item);
                        // The version key is added only when an override returns a field and a
                        // value, both non-empty.
                        if (uniqueKeyForVersion != null && !string.IsNullOrEmpty(uniqueKeyForVersion.Item1) && !string.IsNullOrEmpty(uniqueKeyForVersion.Item2))
                        {
                            fieldList2.Add(QueryLayer.BuildAtomicUpdateQuery(uniqueKeyForVersion.Item1, uniqueKeyForVersion.Item2, string.Empty));
                        }

                    }

                    maps.Add(QueryLayer.BuildRecursiveUpdateQuery(fieldList2, query1, query2, false));
                }
            }
            if (fileNoItemListToBeUpdated != null && fileNoItemListToBeUpdated.indexItems != null && fileNoItemListToBeUpdated.indexItems.Count > 0)
            {
                // Paths are renamed before the soft-delete update is submitted.
                UpdatePath(fileNoItemListToBeUpdated, false);
            }
            string query3 = QueryLayer.BuildFinalAtomicUpdateQuery(maps.ToList());

            // Commit happens unless the request sets noCommit.
            SubmitUpdateQuery(query3, !req.noCommit, req.indexingOptions.versionFlag, Pelvevel.InfoRetrieval.Constants.EdgeOperationName.SOFT_DELETE_ITEM);

        }

        //Optional method to allow return UNIQUE field specific to a backup product for Version+Similar ops       
        protected virtual Tuple<string, string> GetUniqueKeyForVersion(AppMsg.CVCentralIndexItem item)
        {
            // The base returns null, so DeleteItems adds no version-specific field unless a
            // subclass overrides this.
            return null;
        }

        //Optional method to set DATE_DELETED, child class can override this behavior
        protected virtual string GetDateTimeDeleted(AppMsg.CVCentralIndexItem item)
        {
            // Returns the item's existing DATE_DELETED, or the current Unix time as a string.
            // DeleteItems calls this twice for a folder, and the fallback is evaluated on each
            // call.
            return CentralIndexHelper.getProp(item, AppMsg.MetaDataComponents.DATE_DELETED, Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now).ToString());
        }
    }
}
