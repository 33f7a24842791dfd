/*
 * Answers per-subclient data source questions from one process-wide map that is loaded from the
 * database on first use. The map is built lazily under a shared lock. Once a load succeeds, a
 * cache entry named "SubClientDataSources" is registered with a removal callback that discards the
 * map, so the next read reloads it. Every public lookup goes through
 * GetDataSourceDetailsForSubClientIdWitRetry. When a subclient is missing, that method removes the
 * cache entry and looks once more. Lookups log exceptions and return null, zero or false instead
 * of throwing, except the int overload of GetLiteralProperties and GetAllDataSources.
 */
using System;
using System.Collections.Generic;

using DM2WebDB;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;
using Newtonsoft.Json.Linq;
using DM2WebLib.DM2Cache;
using System.Linq;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.common
{
    public class DataSourceImpl
    {
        /// <summary>
        /// Guards both statics below, and is held by callers for the duration of each map lookup.
        /// C# lock is re-entrant, so the nested lock inside GlobalEngineMap does not deadlock when
        /// a caller already holds it.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Null until the first GlobalEngineMap read and again after DeInitialize. It can also be
        /// an instance whose load failed, which then has null dictionaries.
        /// </summary>
        private static FlattenDataSourceDetailsInfo _globalDataSourceMap;

        /// <summary>
        /// Set only after a load succeeds. While it is false, each GlobalEngineMap read constructs
        /// a new map and hits the database again.
        /// </summary>
        private static bool _isDSMapInitialized = false;

        // defines the amount of time the generic mapper interface will stay cached in memory since last access
        private const int DEFAULT_CACHE_TIMEOUT_InSeconds = 5400;

        /// <summary>
        /// Registered as the removal callback of the "SubClientDataSources" entry. Any removal
        /// reason, whether expiry after DEFAULT_CACHE_TIMEOUT_InSeconds or an explicit Remove,
        /// leads to the map being dropped and rebuilt on next access.
        /// </summary>
        public static void CacheCallBack(object key, object value, CvCacheCallbackWrapper.CvCacheRemovedReason reason)
        {
            GlobalInitializer.getLogger().DebugLvl("DataSourceImpl:CacheCallBack", 2, " Key - [{0}] removed with [{1}] resetting flatten structure", key, reason.ToString());
            DeInitialize();
        }

        /// <summary>
        /// Clears the map and its flag under the same lock that lookups hold, so a reset cannot
        /// interleave with a lookup in progress.
        /// </summary>
        private static void DeInitialize()
        {
            // we where to reset global map if we come to know that there is a change in data source infomration.
            lock (_lock)
            {
                _globalDataSourceMap.Dispose();
                _globalDataSourceMap = null;
                _isDSMapInitialized = false;
                GlobalInitializer.getLogger().DebugLvl("DataSourceImpl:DeInitialize", 2, "Invoked reset module.");
            }
        }

        /// <summary>
        /// Lazy build under the lock, so only one thread does the database load. Callers hold _lock
        /// while they use the map, so a DeInitialize cannot clear it between this read and their lookup.
        /// </summary>
        private static FlattenDataSourceDetailsInfo GlobalEngineMap
        {
            // Returns whatever instance was last built. If the load failed, that instance's
            // lookups throw on their null dictionaries, and the callers' catch blocks turn that
            // into a null result.
            get
            {
                // The unlocked check keeps the common path cheap. The second check inside the lock
                // stops a thread that was waiting from loading the map again after another thread
                // has already finished.
                if (_isDSMapInitialized == false)
                {
                    // we should exclusively lock as filling this information is expensive and shoudl happen once per instance.
                    lock (_lock)
                    {
                        // another thread might be holding the lock to fill the contents and we can skip that reading the content
                        if (_isDSMapInitialized == false)
                        {
                            // The constructor performs the database load itself and swallows its
                            // own exceptions, so success is read from IsDataSourceMapInitialized
                            // rather than from a throw.
                            _globalDataSourceMap = new FlattenDataSourceDetailsInfo();

                            if (_globalDataSourceMap.IsDataSourceMapInitialized)
                            {
                                _isDSMapInitialized = true;
                                // The cache entry exists only to drive expiry. When it is removed,
                                // CacheCallBack resets the map. It is added only after a
                                // successful load, so a failed load is never marked initialized
                                // and is retried on the next read.
                                CacheImpl.AddToCustomEntity("SubClientDataSources", true, null, DEFAULT_CACHE_TIMEOUT_InSeconds, 0, CacheCallBack);
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl("DataSourceImpl:GetFlattenMap", 1, "Could not initialize data source information");
                            }

                        }
                    }
                }


                return _globalDataSourceMap;
            }
        }


        /// <summary>
        /// Looks a subclient up by its AppId key. If the lookup misses, the "SubClientDataSources"
        /// entry is removed, and its registered callback resets the map; the lookup is then
        /// repeated once. This lets a subclient created after the last load be found without
        /// waiting for the timeout. Returns null if both attempts miss or if anything throws.
        /// </summary>
        public static DataSourceDetailsInfo GetDataSourceDetailsForSubClientIdWitRetry(int subClientId)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetDataSourceDetailsForSubClientIdWitRetry()";

            DataSourceDetailsInfo dataSrcInfo = null;

            try
            {
                // The map reference and the lookup are taken under one lock, so a concurrent
                // DeInitialize cannot null the map between the two.
                lock (_lock) dataSrcInfo = GlobalEngineMap.GetDataSourceDetailsForSubClientId(subClientId);

                if (dataSrcInfo == null)
                {
                    // The lock is not held here, because removing the entry leads into
                    // CacheCallBack, which takes the lock itself.
                    CacheImpl.Remove("SubClientDataSources");

                    lock (_lock) dataSrcInfo = GlobalEngineMap.GetDataSourceDetailsForSubClientId(subClientId);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }

            return dataSrcInfo;
        }

        /// <summary>
        /// Copies the fields of one data source into the CIServer contract. version is always empty
        /// and type is always SearchProvider.CVEngine.
        /// </summary>
        private static CIServer DataSourceDetailsInfoToCIServer(DataSourceDetailsInfo ds)
        {
            return new CIServer()
            {
                cloudID = ds.cloudID,
                cIServerURL = ds.cIServerURL,
                clientId = ds.clientId,
                clientName = ds.clientName,
                basePort = ds.basePort,
                hostName = ds.hostName,
                version = "",
                type = SearchProvider.CVEngine,
                engineName = ds.engineName,
                serverType = ds.serverType,
                indexServerClientId = ds.indexServerClientId,
                internalCloudName = ds.internalCloudName,
                dataSourceId = ds.dataSourceId
            };
        }

        /// <summary>
        /// Returns a one-element list for a known subclient and null otherwise; it never returns an
        /// empty list.
        /// </summary>
        public static List<CIServer> GetDataSourceBySubClient(int subClientId)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetDataSourceBySubClient()";

            List<CIServer> servers = null;
            try
            {
                DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dataSrcInfo != null)
                {
                    servers = new List<CIServer> { DataSourceDetailsInfoToCIServer(dataSrcInfo) };
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl(FUNCTION_TAG, 2, "Unable to get data source details for subclient {0}, error message [{1}]", subClientId, ex.Message);
            }

            return servers;
        }


        /// <summary>
        /// Reads a named task's arguments from the data source's CaConfig JSON array. For example,
        /// [{"task":"a","arguments":["x","y"]}] with caconfigPropName "a" returns "x,y". Returns
        /// null when the subclient, the name, the config or the task is missing, or when parsing
        /// fails.
        /// </summary>
        public static string GetDataSourceCaConfigProperty(int subClientId, string caconfigPropName)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetDataSourceCaConfigProperty()";
            string val = null;
            try
            {
                DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dataSrcInfo != null && String.IsNullOrWhiteSpace(caconfigPropName) == false)
                {
                    String caConfigStr = dataSrcInfo.CaConfig;
                    Dictionary<string, string> map = null;
                    if (String.IsNullOrWhiteSpace(caConfigStr) == false)
                    {
                        // A string that is not a JSON array throws here; the exception is caught
                        // below and the method returns null.
                        JArray jCaConfig = JArray.Parse(caConfigStr);
                        if (jCaConfig.Count > 0)
                        {
                            map = new Dictionary<string, string>();
                            // Each element must be a JSON object. Any other element makes the cast
                            // throw, and the whole lookup returns null.
                            foreach (JObject evt in jCaConfig)
                            {
                                JToken val2 = evt["arguments"];
                                if (val2 is JArray)
                                {
                                    // Objects whose "arguments" is not an array are skipped. If
                                    // the same task appears twice, the later entry overwrites the
                                    // earlier one. The lookup is an exact, case-sensitive match on
                                    // the task string.
                                    map[(string)evt["task"]] = string.Join(",", ((IEnumerable<JToken>)val2).Select(jv => (string)jv).ToArray<string>());
                                }
                            }
                        }
                        else
                        {
                            // Reached when the array parses but is empty ("[]"). map stays null,
                            // so val stays null.
                            LogUtil.getLogger().DebugLvl("DataSourceImpl:GetDataSourceDetailsAndPopulateMaps()", 1, "Failed to parse caconfig {0} for subclient {1}", caConfigStr, subClientId);
                        }

                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl("DataSourceImpl:GetDataSourceDetailsAndPopulateMaps()", 2, "Empty caconfig for subclient {0}", subClientId);
                    }

                    if (map != null)
                    {
                        map.TryGetValue(caconfigPropName, out val);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }

            return val;
        }


        /// <summary>
        /// Resolves the subclient's LiteralProperties string and decodes it with the string
        /// overload. Returns null when the subclient is unknown or the string yields nothing.
        /// Exceptions from the overload are already caught there.
        /// </summary>
        public static Dictionary<string, string> GetLiteralProperties(int subClientId)
        {
            DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

            Dictionary<string, string> props = null;
            if (dataSrcInfo != null)
            {
                props = GetLiteralProperties(dataSrcInfo.LiteralProperties);
            }
            if (props == null)
            {
                LogUtil.getLogger().DebugLvl("DataSourceImpl:GetLiteralProperties(int)", 5, "Empty literalproperties for subclient {0}", subClientId);
            }
            return props;
        }

        /*
         * This method to be used for action roll back scenario.
         * on action rollback when entity goes live, we wont have arhStub(literalstr) 
         * from where we can read the original DS that this entity was part of.
         * In such cases passed literalStr can be of original entity.
         * Also generic method to get a dictionary for literal properties
         * 
         * This method parser literalPropsStr using xmlManagedMsg Decoder.Unserialize.
         * For the returned object type, checks whether it instance of dm2massindexing.NameValueMaps.
         * if yes iteratates through the list, and copies values to map.
         * 
         * params 
         *   literalPropsStr - string to unserilize and construct map.
         * 
         * return dictionary.
         */
        public static Dictionary<string, string> GetLiteralProperties(string literalPropsStr)
        {
            Dictionary<string, string> props = null;
            try
            {
                if (String.IsNullOrWhiteSpace(literalPropsStr) == false)
                {
                    object unserObject = new XmlManagedMsg.CVXMLDecoder().UnserializeObject(literalPropsStr);
                    // This is an exact runtime type match, so a subtype of NameValueMaps is not
                    // accepted and leaves the result null.
                    if (unserObject.GetType() == typeof(DM2ContentIndexingMsg.NameValueMaps))
                    {
                        props = new Dictionary<string, string>();
                        foreach (NameValueMap val in ((DM2ContentIndexingMsg.NameValueMaps)unserObject).nameValues)
                        {
                            // Pairs with a blank name or a blank value are dropped, and a repeated
                            // name keeps its last value. A valid NameValueMaps in which every pair
                            // is blank therefore yields an empty dictionary rather than null.
                            if (String.IsNullOrWhiteSpace(val.name) == false && String.IsNullOrWhiteSpace(val.value) == false)
                            {
                                props[val.name] = val.value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DataSourceImpl:GetLiteralProperties(string)", ex);
            }

            return props;
        }

        /// <summary>
        /// Returns 0 when the subclient has no data source or the lookup fails, so callers cannot
        /// tell a real id of 0 from "not found".
        /// </summary>
        public static int GetDataSourceIdForSubClient(int subClientId)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetDCPlanId()";

            int dsId = 0;
            try
            {
                DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dataSrcInfo != null)
                {
                    dsId = dataSrcInfo.dataSourceId;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }

            return dsId;
        }


        /// <summary>
        /// Returns null when the subclient has no data source or the lookup fails.
        /// </summary>
        public static string GetDataSourceNameForSubClient(int subClientId)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetDataSourceNameForSubClient()";

            string dsName = null;
            try
            {
                DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dataSrcInfo != null)
                {
                    dsName = dataSrcInfo.datasourceName;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }

            return dsName;
        }

        /// <summary>
        /// Returns false both when the subclient is unknown and when the flag is off.
        /// </summary>
        public static bool GetPushMetaDataOnlyForSubClient(int subClientId)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetPushMetaDataOnlyForSubClient()";

            bool pushOnlyMetadata = false;

            try
            {
                DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dataSrcInfo != null)
                {
                    pushOnlyMetadata = dataSrcInfo.PushOnlyMetadata;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }

            return pushOnlyMetadata;
        }

        /// <summary>
        /// Returns 0 when the subclient has no data source or the lookup fails.
        /// </summary>
        public static int GetDCPlanId(int subClientId)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetDCPlanId()";

            int dcPlanId = 0;
            try
            {
                DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dataSrcInfo != null)
                {
                    dcPlanId = dataSrcInfo.DCPlanId;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }

            return dcPlanId;
        }

        /// <summary>
        /// Returns the data source's cloud id, or 0 when the subclient is unknown or the lookup
        /// fails.
        /// </summary>
        public static int GetDCCloudId(int subClientId)
        {
            const string FUNCTION_TAG = "DataSourceImpl:GetDCCloudId()";

            int cloudId = 0;
            try
            {
                DataSourceDetailsInfo dataSrcInfo = GetDataSourceDetailsForSubClientIdWitRetry(subClientId);

                if (dataSrcInfo != null)
                {
                    cloudId = dataSrcInfo.cloudID;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }

            return cloudId;
        }

        /// <summary>
        /// Returns the list instance that was loaded, which is null if the load failed before it
        /// was assigned. The lock covers only fetching the reference; callers read the list after
        /// the lock is released. An exception thrown while the map is loaded or read reaches the
        /// caller.
        /// </summary>
        public static DataSourceDetailsInfoList GetAllDataSources()
        {
            lock (_lock) return GlobalEngineMap.DsList;
        }

    }

    /// <summary>
    /// Holds one database snapshot of all data sources, indexed two ways: by AppId, which is the
    /// subclient id the lookups use, and by dataSourceId. A new instance is built on each reload
    /// rather than the existing one being refreshed.
    /// </summary>
    class FlattenDataSourceDetailsInfo : IDisposable
    {
        public bool IsDataSourceMapInitialized
        {
            get { return _isDSMapInitialized; }
        }

        /// <summary>
        /// Set only after both dictionaries have been filled without an exception.
        /// </summary>
        private bool _isDSMapInitialized;
        /// <summary>
        /// Keyed by AppId. The subclient-based lookups in DataSourceImpl read this dictionary.
        /// </summary>
        private Dictionary<int, DataSourceDetailsInfo> _appIdToDsInfoMap;
        /// <summary>
        /// Keyed by dataSourceId and read only by GetDataSourceDetailsFor.
        /// </summary>
        private Dictionary<int, DataSourceDetailsInfo> _dsIdToDsInfoMap;
        /// <summary>
        /// The raw list from the database. Dispose leaves it in place, so it outlives the
        /// dictionaries.
        /// </summary>
        private DataSourceDetailsInfoList _dsList;

        /// <summary>
        /// Loads eagerly and never throws. On failure, both dictionaries are nulled and the flag
        /// stays false, which GlobalEngineMap checks to decide whether to keep this instance as
        /// loaded.
        /// </summary>
        public FlattenDataSourceDetailsInfo()
        {
            const string FUNCTION_TAG = "DataSourceImpl:FlattenDataSourceDetailsInfo()";
            try
            {
                // On a freshly constructed instance the flag is always false, so this branch
                // always runs.
                if (_isDSMapInitialized == false)
                {
                    _appIdToDsInfoMap = new Dictionary<int, DataSourceDetailsInfo>();
                    _dsIdToDsInfoMap = new Dictionary<int, DataSourceDetailsInfo>();
                    GetDataSourceDetailsAndPopulateMaps();

                    _isDSMapInitialized = true;
                }
            }
            catch (Exception ex)
            {

                //might be precondition not reached. retry after some time
                if (_isDSMapInitialized == false)
                {
                    // Nulling the dictionaries makes every later lookup on this instance throw,
                    // rather than answer from a partly filled map.
                    _appIdToDsInfoMap = null;
                    _dsIdToDsInfoMap = null;
                }

                LogUtil.getLogger().logException(FUNCTION_TAG, ex);
            }
        }


        /// <summary>
        /// A null list, or one whose list-set flag is false, leaves both dictionaries empty but
        /// still counts as a successful load.
        /// </summary>
        private void GetDataSourceDetailsAndPopulateMaps()
        {
            _dsList = new dmCloud().GetDataSourceDetailsBySubclientId();

            if (_dsList != null)
            {
                if (_dsList.islistofDataSourceDetailsInfoSet)
                {
                    foreach (DataSourceDetailsInfo dsInfo in _dsList.listofDataSourceDetailsInfo)
                    {
                        // If two entries share an AppId or a dataSourceId, the later one in the
                        // list wins.
                        _appIdToDsInfoMap[dsInfo.AppId] = dsInfo;
                        _dsIdToDsInfoMap[dsInfo.dataSourceId] = dsInfo;


                    }
                }
            }
        }



        /// <summary>
        /// Returns null for an unknown id. Throws if the load failed, because the dictionary is
        /// then null.
        /// </summary>
        public DataSourceDetailsInfo GetDataSourceDetailsForSubClientId(int subClientId)
        {
            DataSourceDetailsInfo dsInfo = null;
            _appIdToDsInfoMap.TryGetValue(subClientId, out dsInfo);

            return dsInfo;
        }

        /// <summary>
        /// Looks a data source up by its id rather than by subclient, and returns null when the id
        /// is absent.
        /// </summary>
        public DataSourceDetailsInfo GetDataSourceDetailsFor(int dsId)
        {
            DataSourceDetailsInfo dsInfo = null;
            _dsIdToDsInfoMap.TryGetValue(dsId, out dsInfo);

            return dsInfo;
        }


        public DataSourceDetailsInfoList DsList
        {
            get
            {
                return _dsList;
            }
        }

        /// <summary>
        /// Drops the dictionaries so the snapshot can be reclaimed. Any lookup on this instance
        /// afterwards throws.
        /// </summary>
        public void Dispose()
        {
            _isDSMapInitialized = false;
            _appIdToDsInfoMap = null;
            _dsIdToDsInfoMap = null;
            LogUtil.getLogger().DebugLvl("DataSourceImpl:~FlattenDataSourceDetailsInfo()", 1, "Disposing module {0} ");
        }
    }
}
