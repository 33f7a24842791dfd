/*
 * Counts and facets indexed documents through a datasource's default search handler, and builds
 * and checks the property lists used when file system, email and database datasources are set up.
 * Every search goes through a DCubeSearch handler instance, and JSON replies are read with
 * Newtonsoft's JObject. The two search methods log and swallow errors, returning 0 or null
 * instead. AdjustFSProperties changes the caller's input list in place, while GetFSValidProperties
 * takes the list from GetCommonValidProperties and throws when the access node's OS type does not
 * fit the include path.
 */
using System;
using System.Collections.Generic;
using DM2WebDB.sea;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DM2WebLib.Utils;
using com.pelvevel.biz.http;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.sea;
using DM2WebLib;
using DM2WebDB;
using System.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        /// <summary>
        /// Returns numFound from the search reply, or 0 when no default handler exists, the search
        /// reports an error code, the reply is not a JSON object, the response node is missing, or
        /// any exception occurs.
        /// </summary>
        public long GetTotalDocumentCount(int datasourceId , string q = null)
        {
            string method_name = "EdiscoveryHelper:GetTotalDocumentCount";
            long totalCount = 0;
            try { 
                dbSearchHandler handler = new dbSearchHandler();
                int handlerId = 0;
                // The handler id is filled in through the ref argument, and the search only runs
                // when a default handler is found.
                if (handler.IsDefaultHandlerExists(datasourceId, ref handlerId))
                {
                    if (string.IsNullOrWhiteSpace(q))
                    {
                        // With no query given, the filter comes from HANDLERFILTER formatted with
                        // FIELD_FILE_ISFILE and 1, so only entries with that field set to 1 are
                        // counted.
                        q = string.Format(HANDLERFILTER, FIELD_FILE_ISFILE, 1);
                    }
                    // The query travels as request parameters, with WT set to JSON so the reply
                    // can be parsed below.
                    DCubeSearchRequest req = new DCubeSearchRequest
                    {
                        searchParams = new System.Collections.Generic.List<NameValuePair>
                            {
                                new NameValuePair { key = "q", value =q },
                                new NameValuePair { key = WT, value = JSON }

                            }
                    };


                    string results = null;
                    LogUtil.getLogger().DebugLvl(method_name, 10, "Performing search to check if client is contentindexed[{0}]", q);

                    // The handler name and raw query string are passed as null here because the
                    // request object carries the parameters; any non-zero errorCode leaves the
                    // count at 0.
                    if (new DCubeSearch().getInstance(DCubeSearch.DCubeSearchType.Handler).PerformSearch(UserId, handlerId, null, null, req, ref results).errorCode == 0)
                    {
                        // Replies that are empty or do not start with "{" are skipped, so
                        // JObject.Parse only sees object text.
                        if (!string.IsNullOrWhiteSpace(results) && results.StartsWith("{"))
                        {

                            JObject objTree = JObject.Parse(results);
                            if (objTree["response"] != null)
                            {
                                // The nullable cast turns a missing numFound into 0 rather than
                                // throwing.
                                totalCount = (long?)objTree["response"]["numFound"] ?? 0;
                            }
                        }
                    }
                }else
                {
                    LogUtil.getLogger().DebugLvl(method_name, 1, String.Format("Unable to get default handler for datasource :[{0}]",datasourceId));
                }
            }catch(Exception ex){
                // The exception is logged and not rethrown, so callers get the count held so far,
                // which is 0 unless parsing finished.
                LogUtil.getLogger().logException(method_name, ex);
            }
            return totalCount;
        }
        /// <summary>
        /// Returns term-to-count pairs for one field from the first default handler entry; returns
        /// null when no handler, search error, unparsable reply, missing facet array or early
        /// exception occurs.
        /// </summary>
        public Dictionary<string,int> GetFacetForField(int datasourceId, string field, string q = null)
        {
                string method_name = "EdiscoveryHelper:GetFacetForField";
            Dictionary<string, int> applicationFacet = null;
            try
            {
                //get default search handler for datasource
                SearchHandler searchHandler = new SearchHandler();
                SearchHandlerInfoResp res = searchHandler.GetDefaultHandler(UserId, datasourceId);

                if (res != null && res.handlerInfos != null && res.handlerInfos.Count > 0)
                {
                    //Default handler should be one returned as first is sorted by create time in the result
                    SearchHandlerInfo searchHandlerDatasource = res.handlerInfos[0];

                    //Get search response
                    if (string.IsNullOrWhiteSpace(q))
                    {
                        q = string.Format(HANDLERFILTER, FIELD_FILE_ISFILE, 1);
                    }
                    
                    string results = null;
                    // rows=0 asks for no documents, so the reply carries only the facet counts for
                    // the field; q and field are placed into the string as given.
                    string queryString = string.Format("q={0}&facet=true&facet.field={1}&rows=0&wt=json",
                                                       q,
                                                       field);
                    LogUtil.getLogger().DebugLvl(method_name, 10, "Performing search to check if client is contentindexed[{0}]", queryString);
                    // Unlike GetTotalDocumentCount, this call passes the handler name and a raw
                    // query string and leaves the request object null.
                    if (new DCubeSearch().getInstance(DCubeSearch.DCubeSearchType.Handler).PerformSearch(UserId,
                            searchHandlerDatasource.handlerId,
                            searchHandlerDatasource.handlerName,
                            queryString, null, ref results).errorCode == 0)
                    {
                        if (!string.IsNullOrWhiteSpace(results) && results.StartsWith("{"))
                        {
                            JObject objTree = JObject.Parse(results);
                            // The requested field is passed to facet.field, and the counts are
                            // read from that field's entry. A missing facet_counts or
                            // facet_fields node throws here and the method returns null.
                            JArray appFacet = objTree["facet_counts"]["facet_fields"][field] as JArray;
                            // A field with no facet array returns null, while an empty array
                            // returns an empty dictionary.
                            if (appFacet != null)
                            {
                                applicationFacet = new Dictionary<string, int>();

                                //Get list of object instead of JTokens
                                List<object> objList = appFacet.ToObject<List<object>>();

                                // The facet array alternates term and count, so it is read in
                                // steps of two: ["pdf",12,"doc",3] becomes {"pdf":12,"doc":3}. An
                                // odd-length array makes objList[i + 1] throw, and the catch then
                                // returns the pairs read so far.
                                for (int i = 0; i < objList.Count; i+=2)
                                {
                                    // The indexer overwrites, so a repeated term keeps its last
                                    // count.
                                    applicationFacet[Convert.ToString(objList[i])] = Convert.ToInt32(objList[i + 1]);
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // A failure after the dictionary was created still returns it partly filled; a
                // failure before that returns null.
                LogUtil.getLogger().logException(method_name, ex);

            }
            return applicationFacet;
        }

        /// <summary>
        /// Acts only when inputProp holds the IP addresses property. It searches the associated
        /// application datasource for a content-indexed client matching the name or DNS host name,
        /// then either appends client id and CI status to inputProp or rewrites the include path.
        /// Errors are not caught here and reach the caller.
        /// </summary>
        internal void AdjustFSProperties(int inventoryId , List<DM2ContentIndexingMsg.SEProperty> workingProp ,
                                            List<DM2ContentIndexingMsg.SEProperty> inputProp)
        {
            string method_name = "EdiscoveryHelper:AdjustFSProperties";
            // Find returns the first property whose name compares equal; an entry with a null
            // propertyName would throw inside the lambda.
            DM2ContentIndexingMsg.SEProperty ipAddressProp = inputProp.Find(x => x.propertyName.CompareTo(FIELD_IP_ADDRESSES) == 0);
            if (ipAddressProp != null)
            {
                //check if client is content indexed or not
                DCubeSearch.BaseSearch searchClient = new DCubeSearch().getInstance(DCubeSearch.DCubeSearchType.Handler);

                ediscoveryMetadata ediscoveryMetadata = GetDataSourceEdiscoveryProperty(inventoryId);
                // Missing metadata or no associated datasources end the method without changes.
                if (ediscoveryMetadata != null && ediscoveryMetadata.associatedDatasource != null)
                {
                    // Contains is a substring test, so the first associated datasource whose name
                    // includes the modifier is used.
                    EdiscoveryDatasource appDsrc = ediscoveryMetadata.associatedDatasource.Find(x => x.dsName.Contains(APPCLIENT_DATABASE_DATASOURCE_MODIFIER));
                    if (appDsrc != null)
                    {
                        //Get default search handler of application client
                        SearchHandler searchHandler = new SearchHandler();
                        SearchHandlerInfoResp res = searchHandler.GetDefaultHandler(UserId, appDsrc.datasourceId);

                        if (res != null && res.handlerInfos != null && res.handlerInfos.Count > 0)
                        {
                            //Default handler should be one returned as first is sorted by create time in the result
                            SearchHandlerInfo searchHandlerDatasource = res.handlerInfos[0];
                            DM2ContentIndexingMsg.SEProperty nameProp = inputProp.Find(x => x.propertyName.CompareTo(FIELD_NAME) == 0);

                            DM2ContentIndexingMsg.SEProperty dnsProp = inputProp.Find(x => x.propertyName.CompareTo(FIELD_DNS_HOSTNAME) == 0);

                            // Both fields are needed to build the host query, so their absence is
                            // raised as an exception instead of skipped.
                            if (nameProp == null || dnsProp == null)
                            {
                                throw new Exception("Datasource properties doesnt contains name or dnsHostName field");
                            }
                            //Run search based all hostnames
                            string q = string.Format("({0}:{1} or {2}:{3}) and {4}:{5}", FIELD_USERS_NAME, nameProp.propertyValue,
                                                            FIELD_USERS_NAME, dnsProp.propertyValue, FIELD_CI_STATUS, 1);
                            // The query above matches either value against FIELD_USERS_NAME and
                            // requires FIELD_CI_STATUS 1; for name n1 and host n1.dom it reads
                            // "(U:n1 or U:n1.dom) and S:1", where U and S are those field
                            // constants.
                            DCubeSearchRequest req = new DCubeSearchRequest
                            {
                                searchParams = new System.Collections.Generic.List<NameValuePair>
                                {
                                    new NameValuePair { key = "q", value =q },
                                    new NameValuePair { key = WT, value = JSON }

                                }
                            };

                            string results = null;
                            LogUtil.getLogger().DebugLvl(method_name, 10, "Performing search to check if client is contentindexed[{0}]", q);

                            if (searchClient.PerformSearch(UserId, searchHandlerDatasource.handlerId, searchHandlerDatasource.handlerName, null, req, ref results).errorCode == 0)
                            {
                                int clientId =  EDiscoveryUtilities.GetClientIdFromSearchResponse(results);
                                // Only a positive client id counts as a match; 0 or a negative
                                // value falls to the include path rewrite.
                                if (clientId > 0)
                                {
                                    //Add clientId in this case which can resolve both list of hostnames/user name with the given hostname
                                    inputProp.Add(new DM2ContentIndexingMsg.SEProperty { propertyName = FIELD_CLIENT_ID, propertyValue = clientId.ToString() });
                                    // Both properties are appended, not replaced, so a list that
                                    // already holds them ends up with duplicates.
                                    inputProp.Add(new DM2ContentIndexingMsg.SEProperty { propertyName = FIELD_CI_STATUS, propertyValue = "1" });
                                }else
                                {
                                    //Search include path to check if this refers to another host and need to set clientId for an matching hostname
                                    DM2ContentIndexingMsg.SEProperty includeDirPath = inputProp.Find(x => x.propertyName.CompareTo(PROPERTY_INCLUDE_DIR_PATH) == 0);
                                    if (includeDirPath != null)
                                    {
                                        DM2ContentIndexingMsg.SEProperty dnsHostNameProp = inputProp.Find(x => x.propertyName.CompareTo(FIELD_DNS_HOSTNAME) == 0);
                                        // Every occurrence of the host name in the path is
                                        // replaced, matching case exactly; a path \\h1\share with
                                        // host h1 and IP value v becomes \\v\share.
                                        // dnsHostNameProp is the same entry checked non-null
                                        // above.
                                        includeDirPath.propertyValue = includeDirPath.propertyValue.Replace(dnsHostNameProp.propertyValue, ipAddressProp.propertyValue);
                                        LogUtil.getLogger().DebugLvl(method_name, 10, "field value [{0}]modified to [{1}]",includeDirPath.propertyName, includeDirPath.propertyValue);
                                    }
                                }   //clientId for client name
                            }//Performing search

                        }//Handler search

                    }//appDsrs
                }
            }

        }


        /// <summary>
        /// Returns null when FS iFind is disabled; otherwise the list starts with the create client
        /// property, then an optional pseudo-client id and an optional access node id.
        /// </summary>
        private List<DM2ContentIndexingMsg.SEProperty> GetfsIFindProperties(int projectCloudId , int fsClientId , bool isAccessNodePropertySet)
        {
            string method_name = "EdiscoveryHelper:GetfsIFindProperties";
            List<DM2ContentIndexingMsg.SEProperty> retList = null;
            if (dmConf.IsFSiFindEnabled())
            {
                retList = new List<DM2ContentIndexingMsg.SEProperty>();

                //First add createclient
                DM2ContentIndexingMsg.SEProperty property = new DM2ContentIndexingMsg.SEProperty { propertyName = PROPERTY_CREATE_CLIENT, propertyNameSEA = PROPERTY_CREATE_CLIENT, propertyValue = PROPERTY_VALUE_ARCH_CLIENT };
                retList.Add(property);
                //add pseudo clientId if exists
                int projectClientIdProp = fsClientId;
                // With the GDPR setting on, a non-positive fsClientId falls back to
                // ProjectClientId: fsClientId 0 and ProjectClientId 42 give 42. With it off,
                // fsClientId 0 adds no pseudo-client property.
                if (dmConf.UseGDPRProjectIdForFSClient())
                {
                    projectClientIdProp = (fsClientId > 0 ? fsClientId : ProjectClientId);
                }
                if (projectClientIdProp > 0)
                {

                    DM2ContentIndexingMsg.SEProperty pseudoClientIdProp = new DM2ContentIndexingMsg.SEProperty { propertyName = PROPERTY_PSEUDOCLIENT, propertyNameSEA = PROPERTY_PSEUDOCLIENT, propertyValue = projectClientIdProp.ToString() };
                    LogUtil.getLogger().DebugLvl(method_name, 10, "Adding fsclientId property [{0}] value [{1}]", PROPERTY_PSEUDOCLIENT, projectClientIdProp);
                    retList.Add(pseudoClientIdProp);
                }
                // When the caller has already set an access node, no access node property is added
                // here.
                if (!isAccessNodePropertySet)
                {
                    // A positive, non-NAS file system client becomes its own access node; NAS
                    // clients and a missing client fall back to a default node.
                    if (fsClientId > 0 && !new dmClient().IsNasClient(fsClientId))
                    {
                        //add access node property
                        DM2ContentIndexingMsg.SEProperty accessNodeProp = new DM2ContentIndexingMsg.SEProperty { propertyName = PROPERTY_ACCES_NODE_CLIENT_ID, propertyNameSEA = PROPERTY_ACCES_NODE_CLIENT_ID, propertyValue = fsClientId.ToString() };
                        LogUtil.getLogger().DebugLvl(method_name, 10, "Adding accessnode property [{0}] value [{1}]", PROPERTY_ACCES_NODE_CLIENT_ID, fsClientId);
                        retList.Add(accessNodeProp);
                    }
                    else
                    {
                        //Add accessNodeProp/SEA server here
                        int defaultAccNode = new dmGlobalParam().GetEdiscoveryDefaultAccessNode();
                        // The global default node wins; the SEA server for the cloud is only
                        // looked up when that default is not positive and projectCloudId is
                        // positive.
                        if (defaultAccNode <= 0 && projectCloudId > 0)
                        {
                            //select default SEA server per storage poolId
                            DM2ContentIndexingMsg.CIServer server = SEACommonUtils.getSEAServer(projectCloudId);
                            defaultAccNode = (server != null && server.clientId > 0) ? server.clientId : 0;

                        }
                        // When neither source gives a positive client id, the list gets no access
                        // node property.
                        if (defaultAccNode > 0)
                        {
                            DM2ContentIndexingMsg.SEProperty accessNodeProp = new DM2ContentIndexingMsg.SEProperty { propertyName = PROPERTY_ACCES_NODE_CLIENT_ID, propertyNameSEA = PROPERTY_ACCES_NODE_CLIENT_ID, propertyValue = defaultAccNode.ToString() };
                            LogUtil.getLogger().DebugLvl(method_name, 10, "Adding access node property [{0}] value [{1}]", PROPERTY_ACCES_NODE_CLIENT_ID, defaultAccNode);
                            retList.Add(accessNodeProp);

                        }
                    }
                }
            }
            return retList;
        }

        public List<DM2ContentIndexingMsg.SEProperty> GetEmailValidProperties(int inventoryDatasourceId,
                                                                                DM2ContentIndexingMsg.SEDataSource datasource, int projectCloudId , bool isFileSystem = true)
        {
            // Delegates with true as the extra final argument, which the file system and database
            // variants do not pass.
            return GetCommonValidProperties(inventoryDatasourceId, datasource, projectCloudId, isFileSystem, true);
        }
        public List<DM2ContentIndexingMsg.SEProperty> GetFSValidProperties(int inventoryDatasourceId,
                                                                                DM2ContentIndexingMsg.SEDataSource datasource, 
                                                                                int projectCloudId , int projectId = 0, 
                                                                                bool isFileSystem = true)
        {
            string method_name = "EdiscoveryHelper:GetFSValidProperties";
            // The common list is built first, and the checks below run on that list, including any
            // access node it holds.
            List<DM2ContentIndexingMsg.SEProperty> props = GetCommonValidProperties(inventoryDatasourceId, datasource, projectCloudId, isFileSystem);
        

            //Add ediscoveryMetadata property
            if (isFileSystem)
            {
                // Only inventoryVersion is set, so the serialized JSON holds "1.0" there and
                // default values in the other members.
                string metadataPrp = JsonConvert.SerializeObject(new ediscoveryMetadata
                {
                    inventoryVersion = "1.0"
                });
                props.Add(new DM2ContentIndexingMsg.SEProperty { propertyName = PROPERTY_EDISCOVERYPROPERTY, propertyNameSEA = PROPERTY_EDISCOVERYPROPERTY, propertyValue = metadataPrp });
            }

            DM2ContentIndexingMsg.SEProperty accessNodeProp = props.Find(x => x.propertyName.CompareTo(PROPERTY_ACCES_NODE_CLIENT_ID) == 0);
            if (accessNodeProp != null)
            {
                bool isWindowsSEA = false;
                //Check if SEA server is Windows client or not
                Tuple<int, bool> dstOSType = new dmClient().GetSimOsId(Int32.Parse(accessNodeProp.propertyValue));

                if (dstOSType == null)
                {
                    throw new Exception("Access node is not valid.");
                }

                //property values
                isWindowsSEA = dstOSType.Item2;

                //Compare osType and include path
                DM2ContentIndexingMsg.SEProperty includeDirPath = props.Find(x => x.propertyName.CompareTo(PROPERTY_INCLUDE_DIR_PATH) == 0);
                // Without an include path, or with an empty one, the OS check is skipped.
                if ( includeDirPath != null && !string.IsNullOrEmpty(includeDirPath.propertyValue))
                {
                    bool isWindowsPathFormat = true;
                    string path = string.Empty;
                    // Only the first entry of a comma- or newline-separated path list is checked
                    // against the access node.
                    path = includeDirPath.propertyValue.Split(new string[] { ",", "\n", "\r\n" }, StringSplitOptions.None).First();
                    // A path that neither starts with "/" nor matches isWindowsPath, such as
                    // host:/export, is rejected as an NFS share when projectId is positive and
                    // otherwise treated as non-Windows.
                    if (!path.StartsWith("/") && !isWindowsPath(path))
                    {
                        if (projectId > 0)
                            throw new EDiscoveryCreationException((int)EDiscoveryCreationException.UnSupportedErrorCodes.NFS, "NFS Share is not supported");
                        else
                            isWindowsPathFormat = false;

                    }else if (path.StartsWith("/"))
                    {
                        isWindowsPathFormat = false;
                    }

                    // A mismatch, such as a Windows access node with the path /data, throws an
                    // error naming the access node so the user can choose another.
                    if (isWindowsSEA != isWindowsPathFormat)
                    {
                        string accessNodeName = new dmClient().GetClientName(int.Parse(accessNodeProp.propertyValue));
                        LogUtil.getLogger().DebugLvl(method_name, 10, "Path provided [{0}] can not be analysed using selected index server/access node[{1}]. Please select appropriate access node.", includeDirPath.propertyValue, dstOSType.Item1);
                        throw new Exception(string.Format("Path provided [{0}] can not be analysed using selected index server/access node[{1}]. Please select appropriate access node.", includeDirPath.propertyValue, accessNodeName));
                    }
                }
            }


            
            return props;
        }

        /// <summary>
        /// The regex accepts a drive letter with an optional backslash, or a \\ UNC prefix,
        /// followed by segments without &lt;&gt;:"/\|? and with each inner backslash not after a
        /// space or dot. C:\data\docs and \\srv\share match, /home and host:/export do not, and an
        /// empty string fails because a prefix is required.
        /// </summary>
        public static bool isWindowsPath(string path)
        {            
           return System.Text.RegularExpressions.Regex.IsMatch(path, @"^(([a-zA-Z]:\\?)|\\\\)(((?![<>:""/\\|?]).)+((?<![ .])\\)?)*$");
         }
        public List<DM2ContentIndexingMsg.SEProperty> GetDBValidProperties(int inventoryDatasourceId,
                                                                               DM2ContentIndexingMsg.SEDataSource datasource, int projectCloudId)
        {
            // Passes true, false and true as the flags, so the database list is built with the
            // file system flag set.
            return GetCommonValidProperties(inventoryDatasourceId, datasource, projectCloudId, true, false, true);
        }
    }
}
