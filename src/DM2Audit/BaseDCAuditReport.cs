/*
 * Finds the datasource that audit report records are posted into, keeps it cached, and posts JSON
 * records to it. The AuditDataSourceId getter resolves the id once under a lock by calling the
 * derived class's ConfigureAndFetchDataSource, checks it through DatasourceHandler, and stores the
 * id and solr URL. It then registers a cache entry whose removal callback sets the id back to -1,
 * so the next read resolves it again. A derived ConfigureAndFetchDataSource can call
 * FetchDatasource and then PostProcessFetchDatasource: the first sets ref flags, the second
 * deletes and creates datasources as those flags say, and both save the chosen id in the global
 * parameter named by gxGlobalDCAuditReport. Posts that fail are handed to a PostDataImpl that is
 * created on first need, for later posting.
 */
using System;
using com.pelvevel.biz.sea;
using Newtonsoft.Json;
using com.pelvevel.biz.sea.DCubeDataContract;
using Newtonsoft.Json.Converters;
using DM2WebLib.JsonAudit;

namespace com.pelvevel.biz.DM2Audit
{
    /// <summary>
    /// Derived classes must fill moduleName, collectionName, datasourceName, gxGlobalDCAuditReport
    /// and dsType, because datasource lookup, creation, caching and delayed posting all read them.
    /// </summary>
    public abstract class BaseDCAuditReport
    {
        protected string moduleName;
        protected string collectionName;
        protected string datasourceName;
        /// <summary>
        /// One name used for two things: the cache entry key and the global parameter that stores
        /// the datasource id.
        /// </summary>
        protected string gxGlobalDCAuditReport;
        protected string agm;
        protected DM2ContentIndexingMsg.SEDSType dsType;

        /// <summary>
        /// These statics are shared by all instances and overwritten by every constructor call;
        /// BaseReportPushData reads them for each record.
        /// </summary>
        public static int CURRENT_PROCESSID;
        public static string CURRENT_PROCESSNAME;
        public static string CURRENT_MACHINENAME;
        /// <summary>
        /// -1 means not yet resolved, 0 means resolved but not configured or unusable, and a
        /// positive value is a checked datasource id.
        /// </summary>
        private int _datasourceId = -1;
        /// <summary>
        /// Guards the resolution of _datasourceId and _solrUrl, the reset in CacheCallBack, and the
        /// one-time creation of _postDataImpl.
        /// </summary>
        private object _lock = new object();
        private string _solrUrl;
        private PostDataImpl _postDataImpl;

        #region Datasource management

        /// <summary>
        /// Runs when the cache entry added by AuditDataSourceId is removed; setting the id to -1
        /// makes the next read of AuditDataSourceId resolve the datasource again.
        /// </summary>
        private void CacheCallBack(object key, object value, DM2WebLib.DM2Cache.CvCacheCallbackWrapper.CvCacheRemovedReason reason)
        {
            DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("BaseDCAuditReport:CacheCallBack", 2, " Key - [{0}] removed with [{1}] resetting datasource information", key, reason.ToString());
            lock (_lock)
            {
                _datasourceId = -1;
            }   
        }

        protected int AuditDataSourceId
        {
            get
            {
                // The check outside the lock keeps reads lock-free once the id is known; the check
                // inside stops a thread that waited on the lock from resolving a second time.
                if (_datasourceId == -1)
                {
                    lock(_lock)
                    {
                        if (_datasourceId == -1)
                        {
                            string _methodName = "BaseDCAuditReport:AuditDataSourceId";
                            try
                            {
                                int dataSourceId = ConfigureAndFetchDataSource();
                                if (dataSourceId > 0)
                                {
                                    global::com.pelvevel.biz.sea.DCubeDataContract.DataSourceInfoWrap info = new global::com.pelvevel.biz.sea.DatasourceHandler().GetDataSourceInfoWrap(0, dataSourceId);
                                    // The id is accepted only if the datasource has a non-blank
                                    // solr URL, and the stored id is taken from the returned info
                                    // rather than from the value ConfigureAndFetchDataSource
                                    // returned.
                                    if (info.datasource != null && !string.IsNullOrWhiteSpace(info.datasource.solrUrl))
                                    {
                                        _datasourceId = info.datasource.dataSourceId;
                                        _solrUrl = info.datasource.solrUrl;
                                        DM2WebLib.Utils.LogUtil.getLogger().Error(_methodName, "Retrieved datasource id {0} with solrurl {1}", _datasourceId, _solrUrl);
                                    }
                                    else
                                    {
                                        DM2WebLib.Utils.LogUtil.getLogger().Error(_methodName, "Invalid datasource id {0} provided", dataSourceId);
                                        // Storing 0 rather than -1 ends lookups until the cache
                                        // entry is removed, so a bad id is not re-resolved on
                                        // every read.
                                        _datasourceId = 0;
                                        _solrUrl = string.Empty;
                                    }
                                }
                                else
                                {
                                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 2, "Datasource not configured, dc audit reporting not required {0}", dataSourceId);
                                    _datasourceId = 0;
                                    _solrUrl = string.Empty;
                                }
                            }
                            catch (Exception ex)
                            {
                                // If an exception is thrown before either assignment, the id stays
                                // -1 and the next read tries again.
                                DM2WebLib.Utils.LogUtil.getLogger().logException(_methodName, ex);
                            }

                            // The cache entry is added after every attempt, including failed ones.
                            // It uses the ComplianceReportResetInSec setting, which defaults to
                            // 60*60 = 3600, and registers CacheCallBack as the removal callback
                            // that resets the id.
                            DM2WebLib.DM2Cache.CacheImpl.AddToCustomEntity(gxGlobalDCAuditReport, true, null, DM2WebLib.dmConf.GetGenericIntVal("ComplianceReportResetInSec", 60 * 60), 0, this.CacheCallBack);
                        }
                    }
                }

                return _datasourceId;
            }
        }
        #endregion

        /// <summary>
        /// Each construction records the current process id, process name and machine name into the
        /// shared statics; a failure there is logged and leaves the earlier values in place.
        /// </summary>
        public BaseDCAuditReport()
        {

            try
            {
                BaseDCAuditReport.CURRENT_PROCESSID = System.Diagnostics.Process.GetCurrentProcess().Id;
                BaseDCAuditReport.CURRENT_PROCESSNAME = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                BaseDCAuditReport.CURRENT_MACHINENAME = Environment.MachineName;
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("BaseDCAuditReport()", ex);
            }
        }

        #region Posting
        /// <summary>
        /// Posts one record directly to the given URL instead of through the datasource, with
        /// request and response logging turned off. A non-OK status queues the record for delayed
        /// posting, but a record whose post throws is only logged.
        /// </summary>
        public void PostDataToUrl(BaseReportPushData data, string Url)
        {
            string _methodName = "BaseDCAuditReport:PostData";
            try
            {
                // Wrapping the object in brackets sends it as a JSON array with one element.
                string jsonData = string.Format("[{0}]", data.GetJsonData().ToString());

                DM2WebLib.HttpUtil.HttpResp resp = DM2WebLib.HttpUtil.HttpPostString(
                                                      new DM2WebLib.HttpUtil.HttpReq()
                                                      {
                                                          inputUrl = Url,
                                                          logReq = false,
                                                          logResp = false,
                                                          bodyData = jsonData,
                                                          contentType = "application/json"
                                                      });

                if (resp.statusCode != System.Net.HttpStatusCode.OK)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 5, "Failed to post json data {0} for solrUrl {1} and returned error info {2} : {3}", jsonData, Url, resp.statusCode, resp.exceptionStr);
                    //save it to get delayed posting.
                    GetInstance().Add(data);
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(_methodName, ex);
            }
        }

        /// <summary>
        /// Reading AuditDataSourceId here may trigger datasource resolution. Any status other than
        /// 200 queues the record through GetInstance, while exceptions are only logged.
        /// </summary>
        public void PostData(BaseReportPushData data)
        {
            string _methodName = "BaseDCAuditReport:PostData";
            try
            {
                string jsonData = string.Format("[{0}]", data.GetJsonData().ToString());
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 20, "Data {0}", jsonData);

                PostDataResp resp = new global::com.pelvevel.biz.sea.PostDataHandler().PostJSONData(0, AuditDataSourceId, jsonData);
                if (resp.httpStatus != 200)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 5, "Failed to post json data for datasource id {0} and returned error info {1} {2}", AuditDataSourceId, resp.httpStatus, SEACommonUtils.SerializeJson(resp.error));
                    //save it to get delayed posting.
                    GetInstance().Add(data);
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(_methodName, ex);
            }
        }

        /// <summary>
        /// Holds whatever AuditDataSourceId last stored: null before the first resolution, or empty
        /// when no usable datasource was found.
        /// </summary>
        private string PostSolrUrl
        {
            get
            {
                return _solrUrl;
            }
        }

        /// <summary>
        /// Creates the delayed-post handler once and initializes it with moduleName and the solr
        /// URL known at that moment; a URL resolved later is not passed to the existing instance.
        /// </summary>
        private PostDataImpl GetInstance()
        {
            if (_postDataImpl == null)
            {
                lock (_lock)
                {
                    if (_postDataImpl == null)
                    {
                        _postDataImpl = new PostDataImpl();
                        _postDataImpl.Initialize(moduleName, this.PostSolrUrl, string.Empty);
                    }
                }
            }

            return _postDataImpl;
        }
        #endregion


        /// <summary>
        /// An id of 0 looks up the owner's datasources of type dsType and takes the first; any
        /// other id is fetched directly. The ref flags are only ever set to true, never cleared, so
        /// callers must start them false. For example, input 0 with a matching-cloud datasource 12
        /// returns 12 and stores "12" in the global parameter.
        /// </summary>
        protected int FetchDatasource(int auditDataSourceId, int auditOwnerUserId, int auditCloudId, ref bool createNewDS, ref bool resetExistingDS)
        {
            string _methodName = "BaseDCAuditReport:FetchDatasource";
            DataSourceInfo dsInfo = null;
            global::com.pelvevel.biz.sea.DatasourceHandler dsH = new global::com.pelvevel.biz.sea.DatasourceHandler();
            if (auditDataSourceId == 0)
            {
                DataSourceBasicInfo info = dsH.GetDataSourcesBasicInfo(auditOwnerUserId, 0, 0, dsType);
                if (info != null && info.datasources != null && info.datasources.Count > 0)
                {
                    dsInfo = info.datasources[0];
                }
            }
            else
            {
                dsInfo = dsH.GetDataSourceInfo(auditOwnerUserId, auditDataSourceId);
            }

            if (dsInfo == null)
            {
                // Nothing was found, so only creation is requested and the input id is returned
                // unchanged.
                createNewDS = true;
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 2, "Couldnot fetch datasource for existing input with userid {0}, datasourceid {1}, type {2}", auditOwnerUserId, auditDataSourceId, dsType.ToString());
            }
            else if (dsInfo.cloudID != auditCloudId)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 2, "CloudId doesnt match. Retrieved {0} vs Existing {1} for datasource id {2}", dsInfo.cloudID, auditCloudId, dsInfo.dataSourceId);
                // On a cloud mismatch the found datasource's id is returned so
                // PostProcessFetchDatasource can delete it before creating a new one in
                // auditCloudId.
                auditDataSourceId = dsInfo.dataSourceId;
                resetExistingDS = true;
                createNewDS = true;
            }
            else
            {
                if (auditDataSourceId == 0)
                {
                    auditDataSourceId = dsInfo.dataSourceId;
                    // Saving the discovered id means later calls can pass it in and take the
                    // direct lookup path.
                    DM2WebDB.dmGlobalParam.UpdateGlobalParam(gxGlobalDCAuditReport, auditDataSourceId.ToString(), true);
                }

                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 2, "Using datasource id {0} for processing auditing report", auditDataSourceId);
            }

            return auditDataSourceId;
        }

        /// <summary>
        /// Deletion runs before creation and resets the global parameter to "0" in between. If
        /// creation then fails, the parameter stays "0" and the value returned is the id that was
        /// passed in.
        /// </summary>
        protected int PostProcessFetchDatasource(int auditDataSourceId, int auditOwnerUserId, int auditCloudId, bool createNewDS, bool resetExistingDS)
        {
            string _methodName = "BaseDCAuditReport:PostProcessFetchDatasource";
            global::com.pelvevel.biz.sea.DatasourceHandler dsH = new global::com.pelvevel.biz.sea.DatasourceHandler();
            int retDSId = auditDataSourceId;
            if (resetExistingDS)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 1, "Deleting DC Audit Report datasource {0} for user {1}", auditDataSourceId, auditOwnerUserId);
                dsH.DeleteDatasource(auditOwnerUserId, auditDataSourceId);
                DM2WebDB.dmGlobalParam.UpdateGlobalParam(gxGlobalDCAuditReport, "0", true);
            }

            if (createNewDS)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 2, "Creating new DC Audit datasource in cloud {0} for user {1}", auditCloudId, auditOwnerUserId);
                DM2ContentIndexingMsg.CreateDataSourceReq req = new DM2ContentIndexingMsg.CreateDataSourceReq()
                {
                    collectionReq = new DM2ContentIndexingMsg.CreateCollectionReq()
                    {
                        collectionName = this.collectionName,
                        ciserver = new DM2ContentIndexingMsg.CIServer()
                        {
                            cloudID = auditCloudId
                        }
                    },

                    dataSource = new DM2ContentIndexingMsg.SEDataSource()
                    {
                        datasourceType = this.dsType,
                        datasourceName = this.datasourceName,
                        description = "Default Datasource for DC audit report"
                    }
                };

                DM2ContentIndexingMsg.Error err = new DM2ContentIndexingMsg.Error();
                DataSourceInfo info = dsH.CreateDataSourceWrap(req, auditOwnerUserId, ref err);
                // The error object is checked before the returned info, so a positive errorCode
                // counts as failure even when info is non-null.
                if (err != null && err.errorCode > 0)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 1, "Failed creating new datasource with error code {0} and msg [{1}]", err.errorCode, err.errLogMessage);
                }
                else if (info == null || info.dataSourceId <= 0)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 1, "No response received while creating datasource");
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(_methodName, 1, "Datasource [{0}] created with name {1}, user {2} and cloudId {3}", info.dataSourceId, info.dataSourceName, auditOwnerUserId, auditCloudId);

                    retDSId = info.dataSourceId;
                    DM2WebDB.dmGlobalParam.UpdateGlobalParam(gxGlobalDCAuditReport, retDSId.ToString(), true);
                }
            }

            return retDSId;
        }

        /// <summary>
        /// AuditDataSourceId treats a returned value above 0 as a datasource to check, and zero or
        /// a negative value as reporting turned off.
        /// </summary>
        protected abstract int ConfigureAndFetchDataSource();
    }
}
