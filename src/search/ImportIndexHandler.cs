/*
 * Builds the parameter set for an index import task that copies documents from a source index
 * server into a destination collection. The constructor stores the request and runs Initialize,
 * which validates the request and reads the global switch for importing content. For Start and
 * Resume, Initialize also records the source app id and reads the destination collection version
 * from a data source property. FetchImportIndexParams then assembles the import parameters (token,
 * operation, handle id, resume mark, merge, processor and server settings) and, for Start and
 * Resume, the properties stamped on every imported document. Virtual hooks let derived handlers
 * change merge rules, field mapping, overwrite behaviour and update processors.
 */
using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebLib.Languages;
using DM2WebLib.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.pelvevel.biz.common;

namespace com.pelvevel.biz.search
{    
    /// <summary>
    /// Walks a separator-delimited path one token at a time. Callers read ObjectGuid and EndOfToken
    /// directly as public state.
    /// </summary>
    internal class BrowsePathItem
    {
        private string[] pathTokens;
        private int currentIndex;
        public String ObjectGuid;
        public bool EndOfToken;

        public BrowsePathItem(string path, string separator)
        {
            path = path.Trim();
            if(!string.IsNullOrEmpty(path) && !path.StartsWith(separator))
            {
                path = separator + path;
            }
            // Every character of the separator acts as a split character, and empty entries are
            // dropped. For example, "a/b" with "/" becomes "/a/b" and yields the tokens ["a","b"].
            // An empty or blank path yields no tokens at all.
            pathTokens = path.Split(separator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            currentIndex = 0;
            ObjectGuid = "5"; // default to 5 (file system object)
        }

        public string GetNextToken()
        {
            // The index is post-incremented, so EndOfToken turns true on the call that returns the
            // last token. Calling again after that, or calling on a path with no tokens, throws
            // IndexOutOfRangeException.
            string curToken = pathTokens[currentIndex++];
            EndOfToken = (currentIndex == pathTokens.Length);
            return curToken;
        }
        /// <summary>
        /// True when the next token to be returned is the last one. With ["a","b"], this is false
        /// before any call and true after one call, which is one step ahead of EndOfToken.
        /// </summary>
        public bool IsLeaf()
        {
            return currentIndex == pathTokens.Length - 1;
        }
    }

    public class ImportIndexHandler
    {
        protected DM2ContentIndexingMsg.CVImportIndexReq importReq;
        protected uint jobId;

        protected bool cloudMode;
        protected bool cvSolr;
        /// <summary>
        /// FillServerSpecificImportParams throws unless the destination is in cloud mode or cvSolr
        /// mode.
        /// </summary>
        protected bool V2Schema => cloudMode || cvSolr;
        /// <summary>
        /// Keeps the enum's default value unless Initialize parses a defined AppVersion property.
        /// </summary>
        protected AppCollectionVersion destCollectionVersion;
        protected int sourceAppId;
        protected bool importContent = true;

        /// <summary>
        /// Lower-case "false" and "true" are the textual values this handler writes into the import
        /// parameters.
        /// </summary>
        public static string FALSE_STRING = false.ToString().ToLower();
        public static string TRUE_STRING = true.ToString().ToLower();
        public ImportIndexHandler(CVImportIndexReq req, bool cloud, bool cvsolr)
        {
            importReq = req;
            cloudMode = cloud;
            cvSolr = cvsolr;
            // A null request gives jobId 0, and Initialize then throws from ValidateImportReq.
            jobId = (uint)(importReq?.jobId ?? 0);
            Initialize();
        }

        protected virtual void Initialize()
        {
            // Validation must run first: it guarantees that galaxyFilter[0].appIdList[0], read
            // below for Start and Resume, exists.
            ValidateImportReq();
            try
            {
                var dmGlobalParamObj = new dmGlobalParam();
                // If reading the parameter fails, the exception is logged and importContent keeps
                // its initial value of true.
                importContent = dmGlobalParamObj.GetGlobalParamAsBoolean("CaseManagerImportWithContent", defaultValue: true);
                LogUtil.getLogger().DebugLvl(nameof(ImportIndexHandler), 2, jobId, $"CaseManager index will have content imported from source : [{importContent}]");
            }
            catch (Exception e) { LogUtil.getLogger().logException(nameof(ImportIndexHandler), e); }
            if (importReq.importOpType == ImportIndexOpType.Start || importReq.importOpType == ImportIndexOpType.Resume)
            {
                sourceAppId = importReq.searchReq.advSearchGrp.galaxyFilter[0].appIdList[0];
                // Only the first CI server found for the destination app is consulted for its data
                // source.
                List<CIServer> cIServerList = SearchImpl.GetCIServer(appIdParam: importReq.destinationAppId, mode: 0, pServers: null, dataSourceId: 0);
                if (cIServerList?.Count > 0)
                {
                    if (cIServerList[0]?.dataSourceId > 0)
                    {
                        var props = new dbDatasourceHandler().GetDatasourceProperty(cIServerList[0].dataSourceId, new List<string>() { "AppVersion" });
                        if (props?.Count > 0 && props.ContainsKey("AppVersion"))
                        {
                            int sourceAppVersion;
                            // The value is accepted only if it parses as an integer that the enum
                            // defines. Text that is not numeric, or a number with no enum member,
                            // silently leaves the default version.
                            if (Int32.TryParse(props["AppVersion"], out sourceAppVersion) &&
                                Enum.IsDefined(typeof(AppCollectionVersion), sourceAppVersion))
                            {
                                destCollectionVersion = (AppCollectionVersion)sourceAppVersion;
                            }
                        }
                        else
                        {
                            // This log entry is written only when the property is absent; a parse
                            // failure above produces no message.
                            LogUtil.getLogger().DebugLvl($"{nameof(ImportIndexHandler)}:Initialize", 1,
                                $"Source subclient [{sourceAppId}]: DataSource: [{cIServerList[0]?.dataSourceId}] does not have the [AppVersion] property set. Assuming destination collection to be version_0");
                        }
                    }
                }
                LogUtil.getLogger().DebugLvl($"{nameof(ImportIndexHandler)}:Initialize", 2,
                    $"Source subclient [{sourceAppId}]: CaseManager collection version is [{destCollectionVersion}]");
            }
        }


        /// <summary>
        /// Item1 is null for End and Abort and may be empty for Start and Resume. Item2 is always a
        /// new dictionary.
        /// </summary>
        public Tuple<Dictionary<string, string>, Dictionary<ImportIndexParams, Object>> FetchImportIndexParams()
        {
            Dictionary<string, string> updateProperties = null;
            var importParams = GetImportHandlerParams();
            if (importReq.importOpType == ImportIndexOpType.Start || importReq.importOpType == ImportIndexOpType.Resume)
            {
                updateProperties = BuildImportUpdateProperties();
                if (updateProperties?.Count > 0)
                { // lets also set the properties to add to index - this will be sent to config server so that next stats runs dont recalculate these properties again
                    // The property names are stored as a List<string> under PropertiesToAdd.
                    importParams[ImportIndexParams.PropertiesToAdd] = updateProperties.Keys.ToList(); ;
                }
            }
            return Tuple.Create(updateProperties, importParams);
        }

        /// <summary>
        /// Throws CustomException when the request is null. For Start and Resume, it requires a
        /// search request with at least one galaxy filter whose first app id list is non-empty.
        /// Resume also needs a resume mark, and every operation except Start needs a job token.
        /// </summary>
        private void ValidateImportReq()
        {
            if (importReq == null) { throw new CustomException((uint)Error.DMFAILED, "ImportReq is null"); }

            if (importReq.importOpType == ImportIndexOpType.Start || importReq.importOpType == ImportIndexOpType.Resume)
            {
                if (importReq.searchReq == null) { throw new CustomException((uint)Error.DMFAILED, $"Search request is missing for starting/resuming the import task"); }
                if (importReq.searchReq?.advSearchGrp?.galaxyFilter == null || importReq.searchReq?.advSearchGrp?.galaxyFilter.Count == 0 ||
                    importReq.searchReq?.advSearchGrp?.galaxyFilter[0].appIdList == null || importReq.searchReq.advSearchGrp.galaxyFilter[0].appIdList.Count == 0)
                { throw new CustomException((uint)Error.DMFAILED, $"Search request is missing source subclient information for starting/resuming import task"); }
            }
            if (importReq.importOpType == ImportIndexOpType.Resume && string.IsNullOrEmpty(importReq.resumeJobMark))
            {
                throw new CustomException((uint)Error.DMFAILED, $"Resume mark is missing for resuming the import task");
            }
            if (importReq.importOpType != ImportIndexOpType.Start && string.IsNullOrEmpty(importReq.importJobToken))
            {
                throw new CustomException((uint)Error.DMFAILED, $"Job Token is missing for current import task");
            }
        }


        /// <summary>
        /// Both properties dereference searchReq without a null check. They are reached only
        /// through the Start and Resume paths, where validation has already ensured searchReq is
        /// present.
        /// </summary>
        protected bool IsSourceServerCloudMode => importReq.searchReq.listOfCIServer?.Count > 0 && AnalyticsEngineImpl.IsCloudMode(importReq.searchReq.listOfCIServer[0].cloudID);
        protected bool IsSourceAnIndexServer => importReq.searchReq.listOfCIServer?.Count > 0 && AnalyticsEngineImpl.IsValidCloud(importReq.searchReq.listOfCIServer[0].cloudID);

        /// <summary>
        /// This property is null-safe and is false when any part of the chain is missing.
        /// </summary>
        protected bool IsSourceServerV2Schema => importReq?.searchReq?.listOfCIServer?.IsV2Schema() == true;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so an overriding hook must not add a key that
        /// is already present.
        /// </summary>
        protected Dictionary<ImportIndexParams, Object> GetImportHandlerParams()
        {
            var importparams = new Dictionary<ImportIndexParams, Object>();
            if (!string.IsNullOrEmpty(importReq.importJobToken)) { importparams.Add(ImportIndexParams.ImportJobToken, importReq.importJobToken); }
            // The value is the lower-cased enum name, for example "start" or "resume".
            importparams.Add(ImportIndexParams.ImportOpType, importReq.importOpType.ToString().ToLower());
            importparams.Add(ImportIndexParams.ImportHandleId, jobId.ToString().ToLower());
            switch (importReq.importOpType)
            {                
                // Resume adds the saved mark and then fills the same parameters as Start.
                case ImportIndexOpType.Resume:
                    importparams.Add(ImportIndexParams.ResumeMark, importReq.resumeJobMark);
                    FillStartImportParams(ref importparams);
                    break;
                case ImportIndexOpType.Start:
                    FillStartImportParams(ref importparams);
                    break;
                case ImportIndexOpType.End:
                case ImportIndexOpType.Abort: // nothing more to do
                default:
                    break;
            }
            return importparams;
        }

        /// <summary>
        /// Returns the mapping file which needs to be used while importing data from source server to destination server.
        /// It returns null when source or destination doesnt use V2 schema and must be used with a client which knows about field mapping definitions.
        /// </summary>
        /// <returns>Import field mapping file or null</returns>
        protected virtual string GetFieldMappingFile() { return null; }

        /// <summary>
        /// Order of filling: fixed merge flags, the optional overwrite flag, update processors,
        /// source server settings (which may throw), and finally the merge rules from
        /// SetMergeFields.
        /// </summary>
        protected virtual void FillStartImportParams(ref Dictionary<ImportIndexParams, Object> importparams)
        {
            importparams.Add(ImportIndexParams.MergeMultipleCiJobs, TRUE_STRING);
            importparams.Add(ImportIndexParams.ContentMerge, "CONTENTID");
            importparams.Add(ImportIndexParams.ImportContent, importContent ? TRUE_STRING : FALSE_STRING); 
            importparams.Add(ImportIndexParams.MergeContent, TRUE_STRING);

            // handling UpdateLiteralProperties
            bool overWrite = OverwriteLiteralProperties();
            // The OverwriteProperty key is added only when the value is true, so its value is
            // always "true".
            if (overWrite)
            {
                importparams.Add(ImportIndexParams.OverwriteProperty, overWrite.ToString().ToLower());
            }
            // handling update processors
            string updateProcesorList = GetUpdateProcessorList();
            if(!string.IsNullOrEmpty(updateProcesorList))
            {
                importparams.Add(ImportIndexParams.UpdateProcesors, updateProcesorList);
            }
            FillServerSpecificImportParams(ref importparams);
            SetMergeFields(ref importparams);
        }

        #region MergeRuleHandling

        /// <summary>
        /// Carries the merge rules that SetMergeFields turns into import parameters.
        /// </summary>
        protected class MergeDetailsInfo
        {
            public bool defaultMerge;
            public bool skipMergeAllFields;
            public List<string> skipMergeFields;
            public Dictionary<string, string> customMergeFields;
        }
        /// <summary>
        /// Only the three members other than defaultMerge are read by SetMergeFields. The default
        /// object therefore adds no merge keys.
        /// </summary>
        protected virtual MergeDetailsInfo GetMergeDetailsInfo()
        {
            MergeDetailsInfo retObj = new MergeDetailsInfo();
            retObj.defaultMerge = true; // if no entry found, just default to CONTENTID_APPID merge
            return retObj;
        }

        /// <summary>
        /// Produces "{CONTENTID}_{APPID}".
        /// </summary>
        protected static string GetStandardContentIdMergeFormat() { return $"{MergeFormatString("CONTENTID")}_{MergeFormatString("APPID")}"; }
        protected static string MergeFormatString(string field)
        {
            // In the interpolated string, "{{" and "}}" emit literal braces around the
            // interpolated field. For example, "APPID" becomes "{APPID}".
            return $"{{{field}}}";
        }
        protected virtual void SetMergeFields(ref Dictionary<ImportIndexParams, Object> importparams)
        {
            MergeDetailsInfo mergeDetails = GetMergeDetailsInfo();
            if(mergeDetails.skipMergeAllFields)
            {
                importparams.Add(ImportIndexParams.SkipMergeAllFields, TRUE_STRING);
            }
            // The list object itself is stored as the value, not a joined string.
            if(mergeDetails.skipMergeFields?.Count > 0)
            {
                // format must be <field1>,<field2>,<field3>
                importparams.Add(ImportIndexParams.SkipMergeFields, mergeDetails.skipMergeFields);
            }
            if (mergeDetails.customMergeFields?.Count > 0)
            {
                // format must be <mergeformat1:field1>,<mergeformat2:field2>,<mergeformat3:field3>
                importparams.Add(ImportIndexParams.Merge, mergeDetails.customMergeFields);
            }
        }
        #endregion

        /// <summary>
        /// Sets the import parameters that describe the source server. Destinations that are
        /// neither cloud mode nor cvSolr are rejected. V2-schema sources are reduced to their
        /// leader node, and any other source that is not a valid cloud index server is treated as a
        /// search engine.
        /// </summary>
        protected virtual void FillServerSpecificImportParams(ref Dictionary<ImportIndexParams, Object> importparams)
        {

            var srcIsNonLocalNonCloudIndexServer = false;
            var srcIsSearchEngine = false;
            var srcServersAreCloudServers = false;
            bool isNonV2SchemaServer = false;

            var srcServers = importReq.searchReq.listOfCIServer;
            // Without a first source server there is no URL to import from.
            if(srcServers == null ||  srcServers.Count == 0 || srcServers[0] == null)
            {
                throw new CustomException((uint)DM2Error.CLOUD_INDEX_NOT_FOUND, $"Source server information cannot be retreived");
            }
            if (!V2Schema)
            {
                throw new CustomException((uint)DM2Error.CLOUD_MODE_IMPORT_NOT_SUPPORTED, $"ImportIndex operation to V1 schema index server is not supported");
            }
            isNonV2SchemaServer = !IsSourceServerV2Schema;
            if (IsSourceServerV2Schema)
            {
                LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:FillServerSpecificImportParams", 2, jobId,
                    $"Source subclient [{ sourceAppId }]: ImportIndex operation initiated cloud mode or cvsolr mode index server");
                // NOTE: the check above will also  restrict import workflow from using Power/AnE4 to Power/AnE4
                // set importServer settings for Cloud or CvSolr here
                srcServers = new List<CIServer>() { AnalyticsEngineImpl.GetLeaderNodeServer(srcServers) };
            }
            else
            {
                if (!IsSourceAnIndexServer)
                {
                    srcIsNonLocalNonCloudIndexServer = srcIsSearchEngine = true;
                    // set import server settings for searchengine here
                    srcServers.ForEach(server => server.cIServerURL = $"{server.cIServerURL}/collection1");
                    LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:FillServerSpecificImportParams", 2, jobId,
                    $"Source subclient: [{sourceAppId}] ImportIndex operation initiated from search engine ");
                }

                isNonV2SchemaServer = true;
            }

            // srcServersAreCloudServers is never reassigned here, so this value is "false" on
            // every path.
            importparams.Add(ImportIndexParams.UseSolrCloudImportSettings, srcServersAreCloudServers.ToString().ToLower());
            importparams.Add(ImportIndexParams.UseSolrStandardImportSettings, srcIsNonLocalNonCloudIndexServer.ToString().ToLower());
            importparams.Add(ImportIndexParams.UseSearchEngineImportSettings, srcIsSearchEngine.ToString().ToLower());
            
            // The base GetFieldMappingFile returns null, so no mapping file key is added unless a
            // subclass supplies one.
            if (isNonV2SchemaServer)
            {
                string mappingFile = GetFieldMappingFile();
                if (!string.IsNullOrEmpty(mappingFile))
                {
                    importparams.Add(ImportIndexParams.ImportFieldMappingFile, mappingFile);
                }
                // if null, we let it be
            }
            // Duplicate URLs are removed before joining. For example, two servers with the same
            // URL produce a single entry.
            importparams.Add(ImportIndexParams.Server, string.Join(",", srcServers.Select(s => s.cIServerURL).Distinct()));
        }

        /// <summary>
        /// First adds the destination identity properties to the request's custom properties, then
        /// copies every name/value pair into a dictionary. If a name appears twice, the later value
        /// wins.
        /// </summary>
        protected virtual Dictionary<string, string> BuildImportUpdateProperties()
        {
            Dictionary<string, string> updateProperties = new Dictionary<string, string>();

            AddCustomPropertiesToUpdate(importReq);

            if (importReq?.customProperties?.nameValues?.Count > 0)
            {
                importReq?.customProperties?.nameValues.ForEach(nv => updateProperties[nv.name] = nv.value);
            }
            StringBuilder props = new StringBuilder();
            foreach (var eProp in updateProperties)
            {
                // Each pair is logged as "[name=value];".
                props.Append($"[{eProp.Key}={eProp.Value}]"); props.Append(";");
            }
            LogUtil.getLogger().DebugLvl("CentralIndexSearchCriteria:BuildImportUpdateProperties", 5, jobId,
                $"Source subclient [{sourceAppId}]: These properties will be set in all documents for this import task [{props.ToString()}]");
            return updateProperties;
        }

        protected virtual void AddCustomPropertiesToUpdate(CVImportIndexReq importReq)
        {
            // A positive destinationClientId from the request is used as given. Otherwise the
            // client id is looked up from the destination subclient.
            int cId = importReq.destinationClientId > 0 ? importReq.destinationClientId : new dmClient().GetClientIdBySubclient(importReq.destinationAppId, isSubClient: true);

            AddCustomProperty(importReq, "CLIENTID", cId.ToString());
            AddCustomProperty(importReq, "APPID", importReq.destinationAppId.ToString());
            int appType = new dmClient().GetAppTypeForSubClient(importReq.destinationAppId);
            AddCustomProperty(importReq, "APPTYPE", appType.ToString());
            if(!importContent)
            {
                // When content is not imported, every document is stamped with CI_STATUS "0".
                AddCustomProperty(importReq, "CI_STATUS", 0.ToString());
            }
            
        }

        /// <summary>
        /// Creates the custom property containers on the request when they are missing, then
        /// delegates the add to addProp.
        /// </summary>
        protected void AddCustomProperty(CVImportIndexReq importReq, string fieldName, string value, bool overwrite = false)
        {
            importReq.customProperties = importReq.customProperties ?? new NameValueMaps();
            // add custom properties to import
            importReq.customProperties.nameValues = importReq.customProperties.nameValues ?? new List<NameValueMap>();
            importReq.customProperties.nameValues.addProp(fieldName, value, overwrite);
        }

        protected virtual bool OverwriteLiteralProperties()
        {
            return false;
        }
        protected virtual string GetUpdateProcessorList()
        {
            // Joining a one-element list yields just "CvLiteral".
            return string.Join(",", new List<string>() { "CvLiteral" });
        }
    }
}
