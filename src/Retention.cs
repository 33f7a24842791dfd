/*
 * Applies index retention policies to cloud app index data: it reads retention info from the
 * database and sends rules to SearchImpl.ProcessRetentionRules. Create picks a handler by app
 * type. The SharePoint and OneDrive handlers override ApplyRetention with one unpaged database
 * call, build their rules inline and log search errors. The Dynamics 365 and Teams handlers keep
 * the base flow: list the subclients, page through each subclient's retention info by lastAssocId,
 * and turn each info item into a rule through their GetRetentionRules override. Every rule built
 * is a list of name-value pairs: one IDX_RETENTION_DAYS entry, then one IDX_RETENTION_GUID entry
 * per object.
 */
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using com.pelvevel.biz.common;
using System;
using System.Collections.Generic;
using System.Linq;
using ApiMsg;
using DM2ContentIndexingDataContract;
using com.pelvevel.biz.search;
using com.pelvevel.biz.legacy;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebDB;

namespace com.pelvevel.biz
{
    namespace com.pelvevel.biz.IndexRetention.Retention
    {
	public abstract class BaseIdxRetention
	{
	    /// <summary>
	    /// Page size sent as count in each per-subclient database request.
	    /// </summary>
	    protected int DEFAULT_SUBCLIENT_BATCH_COUNT = 500;
	    /// <summary>
	    /// Overridable page size; neither paged subclass changes it from 500.
	    /// </summary>
	    protected virtual int SubclientBatchCount
	    {
		get
		{
		    return DEFAULT_SUBCLIENT_BATCH_COUNT;
		}
	    }

	    /// <summary>
	    /// Each access resolves the logger named by LoggerAppName, so a subclass switches logs by
	    /// overriding only that name.
	    /// </summary>
	    protected virtual DM2WebLib.EvDebugDM2Wrapper Logger
	    {
		get
		{
		    return DM2WebLib.Utils.LogUtil.getLogger(LoggerAppName);
		}
	    }

	    /// <summary>
	    /// Null here; Dynamics 365 and Teams supply their own log names.
	    /// </summary>
	    protected virtual string LoggerAppName
	    {
		get
		{
		    return null;
		}
	    }

	    /// <summary>
	    /// Returns a new handler for req.appType. Any other app type throws, so callers never
	    /// receive null.
	    /// </summary>
	    public static BaseIdxRetention Create(IdxRetentionReq req)
	    {
		BaseIdxRetention retention = null;
		switch (req.appType)
		{
		    case dmCommonBase.APP_TYPE_SHAREPOINT_ONLINE:
		      retention = new SharePointIdxRetention();
		      break;
                   case dmCommonBase.APP_TYPE_ONE_DRIVE:
                      retention = new OneDriveIdxRetention();
                      break;
                   case dmCommonBase.APP_TYPE_DYNAMICS_365:
                      retention = new Dynamic365IdxRetention();
                      break;
                   case dmCommonBase.APP_TYPE_TEAMS:
                      retention = new TeamsIdxRetention();
                      break;
                   default:
                        throw new Exception("Unsupported appType passed for retention requset.");
                }

            return retention;
        }

        /// <summary>
        /// Fetches the subclients for the index server and app type, then processes each one in
        /// turn with a fresh request that starts at lastAssocId 0. A null subclient list processes
        /// nothing. A failure in one subclient is caught inside ProcessSubclientRetention, so the
        /// remaining subclients still run.
        /// </summary>
        public virtual void ApplyRetention(IdxRetentionReq req)
        {
            DM2WebDB.dmClient dmc = new DM2WebDB.dmClient();
            List<int> subclientList = dmc.GetSubclients((int)req.indexServerClientId, (int)req.appType);
            // Batch the calls for subclients to the AppGetIdxRetention call
            subclientList?.ForEach(id =>
            {
                IdxRetentionReq subclientRetentionReq = new IdxRetentionReq()
                {
                    indexServerClientId = req.indexServerClientId,
                    appType = req.appType,
                    subclientId = id,
                    count = SubclientBatchCount,
                    lastAssocId = 0
                };
                using (new TimerLog(Logger, "BaseIdxRetention:ApplyRetention", EvDebugLvl.INFO_LVL_1, $"Subclient:[{id}] retention ")) 
                { 
                    ProcessSubclientRetention(subclientRetentionReq); 
                }
            });
        }

        /// <summary>
        /// Pages through retention info, updating subclientRetentionReq in place: each response's
        /// lastAssocId becomes the next request's start, and the loop repeats while hasMore is
        /// true. For example, with count 500, three calls are made when the first two responses
        /// report hasMore and the third does not. A null response or body ends paging. Any
        /// exception, including a search error raised by ProcessRetentionResp, is logged and stops
        /// only this subclient.
        /// </summary>
        protected virtual void ProcessSubclientRetention(IdxRetentionReq subclientRetentionReq)
        {
            try {
                GetIdxRetentionInfoResp retentionResp = null;
                do
                {
                    using (new TimerLog(Logger, "BaseIdxRetention:ProcessSubclientRetention", EvDebugLvl.INFO_LVL_5, $"Subclient:[{subclientRetentionReq.subclientId}]  LastAssocId:[{subclientRetentionReq.lastAssocId}] - DBCall to get retentionInfo"))
                    {
                        var dmc = new DM2WebDB.dmClient();
                        retentionResp = dmc.GetIdxRetentionInfo(subclientRetentionReq);
                    }

                    if (retentionResp?.idxRetentionInfoResp == null)
                        break;

                    ProcessRetentionResp(retentionResp);

                    subclientRetentionReq.lastAssocId = retentionResp.idxRetentionInfoResp.lastAssocId;
                }
                while (retentionResp?.idxRetentionInfoResp?.hasMore == true);
            }
            catch (Exception e)
            {
                Logger.logException("BaseIdxRetention:ProcessSubclientRetention", e );
            }
        }

        /// <summary>
        /// Skips a response that lacks a positive subclient id or any object lists. Otherwise it
        /// builds one rule per info item and sends them all in one request for that subclient. When
        /// search reports an error it throws an exception with no message text, carrying the error
        /// under the exceptionErrorMessage key of Data.
        /// </summary>
        protected virtual void ProcessRetentionResp(GetIdxRetentionInfoResp resp)
        {
            if (resp != null && resp.idxRetentionInfoResp?.subclient?.subclientId > 0 && resp != null && resp.idxRetentionInfoResp?.objectLists?.Count > 0)
            {
                using (new TimerLog(Logger, "ProcessRetentionResp", EvDebugLvl.INFO_LVL_5, $"Subclient: [{resp.idxRetentionInfoResp.subclient.subclientId}] Processing [{resp.idxRetentionInfoResp.objectLists.Sum(l => l?.objectIds?.Count ?? 0)}] objects for retention"))
                {
                    // Rules come from the per-item overload, so the base class, which returns null
                    // there, sends nothing.
                    List<CVCentralIndexItem> retentionRules = GetRetentionRules(resp?.idxRetentionInfoResp?.objectLists);
                    if (retentionRules?.Count > 0)
                    {
                        // obj -> id, property-> days
                        var req = new CVCentralIndexItemReq()
                        {
                            appId = new CvEntitiesMsg.GenericEntity() { entityType = 7, subclientId = resp.idxRetentionInfoResp.subclient.subclientId }, // OnGuard,
                            indexItems = retentionRules
                        };
                        var searchImpl = new SearchImpl();
                        var setRetentionResp = searchImpl.ProcessRetentionRules(req);
                        if (setRetentionResp.iserrorMessageSet == true)
                        {
                            var ex = new Exception();
                            ex.Data["exceptionErrorMessage"] = setRetentionResp.errorMessage;
                            throw ex;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Wraps each non-empty name-value list in its own index item. Items that yield a null or
        /// empty list are dropped, and a null input gives an empty list.
        /// </summary>
        protected List<CVCentralIndexItem> GetRetentionRules(List<IdxRetentionInfo> retentionInfoList)
        {
            var retentionRules = new List<CVCentralIndexItem>();
            retentionInfoList?.ForEach(info =>
            {
                List<NameValueMap> list = GetRetentionRules(info);
                if (list?.Count > 0)
                    retentionRules.Add(new CVCentralIndexItem()
                    {
                        customProperties = new NameValueMaps()
                        {
                            nameValues = list
                        }
                    });
            });
            return retentionRules;
        }

        /// <summary>
        /// Per-item hook; a null result means no rule for that item.
        /// </summary>
        protected virtual List<NameValueMap> GetRetentionRules(IdxRetentionInfo retentionInfo)
        {
            return null;
        }
    }

    /// <summary>
    /// SharePoint Online handler: reads all retention info in one call using the caller's request,
    /// with no subclient listing or paging.
    /// </summary>
    public class SharePointIdxRetention : BaseIdxRetention
    {
        public override void ApplyRetention(IdxRetentionReq req)
        {
            string session = "SharePointIdxRetention:ApplyRetention";
            // Fetch from DB the list of retentions
            DM2WebDB.dmClient dmc = new DM2WebDB.dmClient();
            GetIdxRetentionInfoResp retentionResp = dmc.GetIdxRetentionInfo(req);
            if (retentionResp == null)
                return;

            // One instance of this class processes one instance of a SharePointIdxRetentionInfoResp
            // Source client id, date range and subclientId is common per instance
            foreach (SharePointIdxRetentionInfoResp spRetentionInfoResp in retentionResp.spRetentionInfo)
            {
                // Only responses with site retention info set are processed, and each builds its
                // own request for its subclient.
                if (spRetentionInfoResp.isspSiteRetentionInfoSet == true)
                {
                    // Create ApplyRetentionReq for Search to apply retention/idx files
                    var applyRetentionReq = new CVCentralIndexItemReq();
                    List<CVCentralIndexItem> retentionRules = new List<CVCentralIndexItem>();
                    var entity = new CvEntitiesMsg.GenericEntity();
                    entity.entityType = 7;
                    entity.subclientId = spRetentionInfoResp.subclient.subclientId;
                    applyRetentionReq.appId = entity;
                    // Each site retention info becomes one rule when its policy is
                    // delete-older-than-X-days with a positive day count and spObjects is
                    // non-null. A non-null but empty spObjects still yields a rule holding only
                    // the days entry. For example, 30 days and two objects give
                    // IDX_RETENTION_DAYS=30 followed by two IDX_RETENTION_GUID entries holding the
                    // object GUIDs.
                    foreach (SharePointIdxRetentionInfo retentionInfo in spRetentionInfoResp.spSiteRetentionInfo)
                    {
                        CVCentralIndexItem retentionRule = new CVCentralIndexItem();
                        NameValueMaps nameValueMaps = new NameValueMaps();
                        List<NameValueMap> nameValueMapList = new List<NameValueMap>();
                        // Only 1 retention policy type is supported now.
                        IdaMsg.CloudAppsRetentionPolicy retentionPolicy = retentionInfo?.policy?.cloudAppPolicy?.retentionPolicy;

                        // For a specific object in SP site - the days are the same - so set once per objectInfo
                        if (retentionPolicy != null &&
                            retentionPolicy.type == IdaMsg.CloudAppsRetentionType.DELETE_FILES_OLDER_THAN_X_DAYS &&
                            retentionPolicy.numOfDaysForMediaPruning > 0 &&
                            retentionInfo.spObjects != null)
                        {
                            NameValueMap nameValueMap = new NameValueMap();
                            nameValueMap.name = "IDX_RETENTION_DAYS";
                            nameValueMap.value = retentionPolicy.numOfDaysForMediaPruning.ToString();
                            nameValueMapList.Add(nameValueMap);
                            foreach (var spObject in retentionInfo.spObjects)
                            {
                                NameValueMap nvMap = new NameValueMap();
                                nvMap.name = "IDX_RETENTION_GUID";
                                nvMap.value = spObject.objectGUID;
                                nameValueMapList.Add(nvMap);
                            }

                            nameValueMaps.nameValues = nameValueMapList;
                            retentionRule.customProperties = nameValueMaps;
                            retentionRules.Add(retentionRule);
                        }
                    }

                    // Search is called only when at least one rule was built. A search error is
                    // logged and the loop moves on to the next response.
                    if (retentionRules.Count > 0)
                    {
                        applyRetentionReq.indexItems = retentionRules;
                        global::com.pelvevel.biz.search.SearchImpl si = new global::com.pelvevel.biz.search.SearchImpl();
                        var applyRetentionRes = si.ProcessRetentionRules(applyRetentionReq);
                        if (applyRetentionRes.iserrorMessageSet == true)
                        {
                            GlobalInitializer.getLogger().DebugLvl(session, EvDebugLvl.ERROR_LVL_1, $"Error applying retention for subclient [{entity.subclientId}]. Error: [{applyRetentionRes.errorMessage}]");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// OneDrive handler: the same single-call flow as SharePoint, keyed on users instead of site
    /// objects and logging to the OneDrive log.
    /// </summary>
    class OneDriveIdxRetention : BaseIdxRetention
    {
        public override void ApplyRetention(IdxRetentionReq req)
        {
            string session = "OneDriveIdxRetention:ApplyRetention";
            // Fetch from DB the list of retentions
            dmClient dmc = new dmClient();
            GetIdxRetentionInfoResp retentionResp = dmc.GetIdxRetentionInfo(req);
            
            // The request is logged as XML after the database call; the response is logged only
            // when it is non-null.
            OneDriveIndexLogger.info(session,$"OneDrive retention SP 'AppGetIdxRetentionInfo' input : [{DM2WebLib.XMLHelper.encode(req)}]");
            if (retentionResp == null)
                return;

            OneDriveIndexLogger.info(session, $"OneDrive retention SP 'AppGetIdxRetentionInfo' output : [{(global::DM2WebLib.XMLHelper.encode(retentionResp))}]");

            // One instance of this class processes one instance of a OneDriveIdxRetentionInfoResp
            // Source client id, date range and subclientId is common per instance
            foreach (OneDriveIdxRetentionInfoResp oneDriveRetentionInfoResp in retentionResp.oneDriveRetentionInfoResp)
            {
                // User retentions.
                if (oneDriveRetentionInfoResp.objectLists != null)
                {
                    // Create ApplyRetentionReq for Search to apply retention/idx files
                    var applyRetentionReq = new CVCentralIndexItemReq();
                    List<CVCentralIndexItem> retentionRules = new List<CVCentralIndexItem>();
                    var entity = new CvEntitiesMsg.GenericEntity();
                    entity.entityType = 7;
                    entity.subclientId = oneDriveRetentionInfoResp.subclient.subclientId;
                    applyRetentionReq.appId = entity;
                    // Unlike SharePoint, a rule is built only when userGUIDs has at least one
                    // entry, so no rule here holds the days entry alone. Each user GUID becomes
                    // one IDX_RETENTION_GUID entry after the days entry.
                    foreach (OneDriveIdxRetentionInfo retentionInfo in oneDriveRetentionInfoResp.objectLists)
                    {
                        CVCentralIndexItem retentionRule = new CVCentralIndexItem();
                        NameValueMaps nameValueMaps = new NameValueMaps();
                        List<NameValueMap> nameValueMapList = new List<NameValueMap>();
                        // Only 1 retention policy type is supported now.
                        IdaMsg.CloudAppsRetentionPolicy retentionPolicy = retentionInfo?.policy?.cloudAppPolicy?.retentionPolicy;

                        // For a specific object in SP site - the days are the same - so set once per objectInfo
                        if (retentionPolicy != null && //Delete Files older than X Days -- The only supported one now
                            retentionPolicy.type == IdaMsg.CloudAppsRetentionType.DELETE_FILES_OLDER_THAN_X_DAYS &&
                            retentionPolicy.numOfDaysForMediaPruning > 0 &&
                            retentionInfo.userGUIDs != null && retentionInfo.userGUIDs.Count > 0)
                        {
                            NameValueMap nameValueMap = new NameValueMap();
                            nameValueMap.name = "IDX_RETENTION_DAYS";
                            nameValueMap.value = retentionPolicy.numOfDaysForMediaPruning.ToString();
                            nameValueMapList.Add(nameValueMap);
                            foreach (string userGUID in retentionInfo.userGUIDs)
                            {
                                NameValueMap nvMap = new NameValueMap();
                                nvMap.name = "IDX_RETENTION_GUID";
                                nvMap.value = userGUID;
                                nameValueMapList.Add(nvMap);
                            }

                            nameValueMaps.nameValues = nameValueMapList;
                            retentionRule.customProperties = nameValueMaps;
                            retentionRules.Add(retentionRule);
                        }
                    }

                    // Update the retention only if there are rules to update.
                    if (retentionRules.Count < 1)
                    {
                        OneDriveIndexLogger.info(session, $"In OneDrive retention nothing to update for subclient [{entity.subclientId.ToString()}]");
                    }
                    else
                    {
                        applyRetentionReq.indexItems = retentionRules;
                        SearchImpl si = new global::com.pelvevel.biz.search.SearchImpl();
                        // A search error goes to the OneDrive log and is not thrown, so the
                        // remaining responses still run.
                        var applyRetentionRes = si.ProcessRetentionRules(applyRetentionReq);
                        if (applyRetentionRes.iserrorMessageSet == true)
                        {
                            OneDriveIndexLogger.error(session, $"Error applying retention for subclient [{entity.subclientId.ToString()}]. Error: [{applyRetentionRes.errorMessage}]");
                        }
                    }
                }


            }
        }
    }

    /// <summary>
    /// Dynamics 365 handler: uses the base paged flow and supplies only the per-item rule and its
    /// log name.
    /// </summary>
    class Dynamic365IdxRetention : BaseIdxRetention
    {
        protected override string LoggerAppName
        {
            get { return Dynamic365IndexSearchCriteria.DYNAMIIC_INDEX_LOGGER_APP; }
        }

        /// <summary>
        /// Returns an empty list, so the item is dropped, unless the policy is
        /// delete-older-than-X-days with a positive day count. Object ids are added as given, and a
        /// null objectIds leaves a rule holding only the days entry. For example, 90 days and ids
        /// A1 and B2 give IDX_RETENTION_DAYS=90, IDX_RETENTION_GUID=A1 and IDX_RETENTION_GUID=B2.
        /// </summary>
        protected override List<NameValueMap> GetRetentionRules(IdxRetentionInfo retentionInfo)
        {
            List < NameValueMap > nameValueMapList = new List<NameValueMap>();
            // Only 1 retention policy type is supported now.
            IdaMsg.CloudAppsRetentionPolicy retentionPolicy = retentionInfo?.policy?.cloudAppPolicy?.retentionPolicy;

            // For a specific object in SP site - the days are the same - so set once per objectInfo
            if (retentionPolicy?.numOfDaysForMediaPruning > 0 &&
                retentionPolicy?.type == IdaMsg.CloudAppsRetentionType.DELETE_FILES_OLDER_THAN_X_DAYS)
            { 
                nameValueMapList.Add(new NameValueMap { name = "IDX_RETENTION_DAYS", value = retentionPolicy.numOfDaysForMediaPruning.ToString() });

                // For each object id, add the guid 
                if (nameValueMapList.Count > 0)
                    retentionInfo?.objectIds?.ForEach(id => nameValueMapList.Add(new NameValueMap { name = "IDX_RETENTION_GUID", value = id }));

            }

            return nameValueMapList;
        }
    }

    /// <summary>
    /// Teams handler: builds the same rule shape as Dynamics 365, except that object ids are
    /// lowercased.
    /// </summary>
    class TeamsIdxRetention : BaseIdxRetention
    {
        protected override string LoggerAppName
        {
            get { return "TeamsIndexOps"; }
        }

        /// <summary>
        /// For example, 30 days and id AB-12 give IDX_RETENTION_DAYS=30 and
        /// IDX_RETENTION_GUID=ab-12. ToLower follows the current culture.
        /// </summary>
        protected override List<NameValueMap> GetRetentionRules(IdxRetentionInfo retentionInfo)
        {
            List<NameValueMap> nameValueMapList = new List<NameValueMap>();
            // Only 1 retention policy type is supported now.
            IdaMsg.CloudAppsRetentionPolicy retentionPolicy = retentionInfo?.policy?.cloudAppPolicy?.retentionPolicy;

            // For a specific object in SP site - the days are the same - so set once per objectInfo
            if (retentionPolicy?.numOfDaysForMediaPruning > 0 &&
                retentionPolicy?.type == IdaMsg.CloudAppsRetentionType.DELETE_FILES_OLDER_THAN_X_DAYS)
            {
                nameValueMapList.Add(new NameValueMap { name = "IDX_RETENTION_DAYS", value = retentionPolicy.numOfDaysForMediaPruning.ToString() });

                // For each object id, add the guid 
                if (nameValueMapList.Count > 0)
                    retentionInfo?.objectIds?.ForEach(id => nameValueMapList.Add(new NameValueMap { name = "IDX_RETENTION_GUID", value = id.ToLower() }));

            }

            return nameValueMapList;
        }
    }
}

}
