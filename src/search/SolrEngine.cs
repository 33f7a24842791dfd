/*
 * Supplies the Solr-specific steps of the preview request that ViewSourceServlet drives. When no
 * server is known, pickEngineName rotates through Solr index servers outside cloud 0 and Exchange
 * clouds, and sets ServerName and the engine name. populateNodes then lists the matching nodes
 * with their Solr path suffixes, and populateKeyword adds a highlighting query; both write into
 * the shared urlFormatterMap. getURL runs last and joins ServerName and every map entry into the
 * viewsourceservlet query string. Each lookup filters the table returned by
 * dmFastServer.GetFastServers with DataTable.Select expressions.
 */
using com.pelvevel.biz.legacy;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Recall;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using static com.pelvevel.biz.legacy.GlobalInitializer;
namespace com.pelvevel.biz.search
{
    public class SolrEngine : ViewSourceServlet
    {
        /// <summary>
        /// Host names are read from settings once per type, and a null setting becomes an empty
        /// list; hosts on this list are left out of the nodes parameter.
        /// </summary>
        private static readonly List<String> skipnodelist = dmSetting.GetSkipNodeListForPreview() ?? new List<string>();
        

        /*
         * Overridden method used to construct view source servlet URL for the SOLR nodes
         */
        protected override PreviewURL getURL(PreviewRequest previewReq)
        {
            String MY_NAME = "SolrEngine:populateURL";
            // Short-circuits on a null request, so previewReq is dereferenced below only when
            // thumbNailReq is true.
            Boolean thumbNailReq = previewReq != null ? previewReq.isThumbNailReq : false;
            StringBuilder urlBuilder = new StringBuilder();
            urlBuilder.Append(ServerName.Trim());
            urlBuilder.Append("/viewsourceservlet?");
            Boolean firstPair = true;

            // Each map key becomes a query parameter named after its Parameters member, and its
            // trimmed value is passed through Utils.GetUTF8String and Utils.GetURLEncdodedString;
            // e.g. docid 42 and pagesize 10 give S/viewsourceservlet?docid=42&pagesize=10 for
            // ServerName S. Pairs follow the dictionary's enumeration order.
            foreach (var requestParam in urlFormatterMap.Keys)
            {
                if (!firstPair)
                {
                    urlBuilder.Append("&");
                }
                else
                {
                    firstPair = false;
                }
                String value = urlFormatterMap[requestParam];
                urlBuilder.Append(requestParam.ToString());
                urlBuilder.Append("=");
                urlBuilder.Append(Utils.GetURLEncdodedString(Utils.GetUTF8String(value.Trim())));
            }

            // Field selection applies only to plain thumbnails; a full-image request fetches the
            // whole response text, which fireQuery converts to bytes.
            if(thumbNailReq && !previewReq.isFullImageReq)
            {
                urlBuilder.Append("&getfield=thumbnailimage");
            }

            getLogger().DebugLvl(MY_NAME, 3, " View Source URL : [{0}] ", urlBuilder.ToString());
            // With no request, the filter is empty and strict security is off.
            return new PreviewURL()
            {
                url = urlBuilder.ToString(),
                securityFilter = previewReq != null ? previewReq.securityQuery : string.Empty,
                securedStrictly = previewReq != null ? previewReq.SecuredStrictly : false
            };
        }

        /*
         * Overridden method which builds the keyword query for highlighting of the input string
         */
        protected override void populateKeyword(string keyword)
        {
            // A null or empty keyword adds no highlighting parameter; otherwise "tax report"
            // becomes juniper=query.ANY(tax report) before encoding. Dictionary.Add throws on a
            // second juniper entry, so the map must be empty of it on each pass.
            if (!string.IsNullOrEmpty(keyword))
            {
                string keywordString = string.Format("query.ANY({0})", keyword);
                urlFormatterMap.Add(Parameters.juniper, keywordString);
            }
        }

        /*
         * Overridden method which builds the nodes list to be queried for the preview document
         */
        protected override void populateNodes(string engineName, int cloudId)
        {
            String MY_NAME = "SolrEngine:populateNodes";
            DataTable entTbl = (new DM2WebDB.dmFastServer()).GetFastServers(true, true, false, string.Empty);
            SearchProviderSubType searchProviderSubType = default(SearchProviderSubType);
            if (entTbl != null && entTbl.Rows != null && entTbl.Rows.Count > 0)
            {
                // Filter priority: search-all takes every row with an index server engine name,
                // else the rows of the given engine, else the rows of a positive non-Exchange
                // cloud. When none applies, the filter stays empty and DataTable.Select returns
                // all rows.
                string condition = string.Empty;
                if (doSearchAll) {
                    condition = string.Format("{0} IS NOT NULL AND {0} <> ''  ",DM2WebDB.dmFastServer.Columns_GetFastServers.IndexServerEngineName.ToString());
                }
                else if(!string.IsNullOrEmpty(engineName))
                {
                    // Single quotes are doubled so the engine name stays one string literal in the
                    // Select expression; e.g. ci'1 becomes 'ci''1'.
                    condition = String.Format(" {0} = '{1}' AND {2} IS NOT NULL AND {2} <> ''  ", DM2WebDB.dmFastServer.Columns_GetFastServers.EngineName.ToString(), engineName.Replace("'", "''"), DM2WebDB.dmFastServer.Columns_GetFastServers.IndexServerEngineName.ToString());
                }
                else if (cloudId > 0 && !dmFastServer.IsExchangeIndexServerCloud(cloudId, out searchProviderSubType))
                {
                    condition = string.Format(" {0} = {1} AND {2} IS NOT NULL AND {2} <> ''  ", DM2WebDB.dmFastServer.Columns_GetFastServers.CloudID.ToString(), cloudId, DM2WebDB.dmFastServer.Columns_GetFastServers.IndexServerEngineName.ToString());
                }

                DataRow[] entRows = entTbl.Select(condition);
                // Nodes are listed only when at least two rows match; a single match leaves the
                // nodes parameter out of the URL.
                if (entRows != null && entRows.Count() > 1)
                {
                    StringBuilder nodesBuilder = new StringBuilder();
                    Boolean firstPair = true;
                    Boolean isSkipnodePresentForPreview = (skipnodelist == null || skipnodelist.Count == 0) ? false : true;
                    StringBuilder skippedNodes = new StringBuilder();
                    String hostName;
                    String nodeSuffix;
                    Int32 port;
                    foreach (DataRow entRow in entRows)
                    {
                        String indexStore = entRow.Field<String>(DM2WebDB.dmFastServer.Columns_GetFastServers.IndexEngineType.ToString()) ?? String.Empty;
                        // The node host comes from IndexServerEngineName, not HostName; the port
                        // falls back to 0 when the column is null.
                        hostName = entRow.Field<String>(DM2WebDB.dmFastServer.Columns_GetFastServers.IndexServerEngineName.ToString()) ?? String.Empty;
                        port = entRow.Field<int?>(DM2WebDB.dmFastServer.Columns_GetFastServers.Port.ToString()).GetValueOrDefault();
                        nodeSuffix = string.Empty;
                        // Skip-list matching ignores case; skipped hosts are collected only for
                        // the debug log.
                        if (isSkipnodePresentForPreview && skipnodelist.Exists(item => item.Equals(hostName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            skippedNodes.Append(hostName);
                            skippedNodes.Append(",");
                            continue;
                        }
                        // Only the two known Solr index types get a suffix; rows of any other type
                        // leave nodeSuffix empty and are dropped from the list.
                        switch (indexStore)
                        {
                            case DM2WebLib.ConstantStrings.NODE_TYPE_SOLR_1:
                                nodeSuffix = "/solr";
                                break;
                            case DM2WebLib.ConstantStrings.NODE_TYPE_SOLR_43:
                                nodeSuffix = "/solr43";
                                break;
                            default:
                                break;
                        }
                        // Entries are comma-separated host[:port]suffix; e.g. row a with port 8983
                        // of type NODE_TYPE_SOLR_1 and row b with port 0 of type NODE_TYPE_SOLR_43
                        // give a:8983/solr,b/solr43.
                        if(!string.IsNullOrEmpty(nodeSuffix))
                        {
                            if (!firstPair)
                            {
                                nodesBuilder.Append(",");
                            }
                            else
                            {
                                firstPair = false;
                            }
                            nodesBuilder.Append(hostName);
                            if (port > 0)
                            {
                                nodesBuilder.Append(":");
                                nodesBuilder.Append(port.ToString());
                            }
                            nodesBuilder.Append(nodeSuffix);
                        }
                    }
                    if (skippedNodes.Length > 0)
                    {
                        getLogger().DebugLvl(MY_NAME, LOG_IDX_DEBUG, "Skipped node list : [{0}]", skippedNodes.ToString());
                    }
                    // If every row was skipped or untyped, no nodes parameter is added.
                    if (nodesBuilder.Length > 0)
                    {
                        urlFormatterMap.Add(Parameters.nodes, nodesBuilder.ToString());
                        getLogger().DebugLvl(MY_NAME, LOG_IDX_DEBUG, "Added nodes list : [{0}]", nodesBuilder.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Round-robin cursor kept per instance. It advances only after a successful pick, so
        /// server switches within one GetPreview call move on to the next candidate.
        /// </summary>
        private int index;
        /// <summary>
        /// Acts only when engineName is empty. It picks a Solr row by rotation, writes that row's
        /// EngineName back through the ref parameter and its HostName into ServerName, and returns
        /// true.
        /// </summary>
        protected override bool pickEngineName(ref string engineName)
        {
            String MY_NAME = "SolrEngine:pickEngineName";
            Boolean returnValue = false;
            if (string.IsNullOrEmpty(engineName))
            {
                DataTable entTbl = (new DM2WebDB.dmFastServer()).GetFastServers(true, true, false, string.Empty);

                if (entTbl != null && entTbl.Rows != null && entTbl.Rows.Count > 0)
                {
                    // Cloud 0 is always excluded, and Exchange index server cloud ids are
                    // appended; e.g. clouds 7 and 9 yield CloudID NOT IN (0,7,9).
                    List<int> excepClouds = new List<int>() { 0 };
                    Dictionary<int, SearchProviderSubType> exchangeIndexServerClouds = (new dmFastServer()).GetExchangeIndexServerClouds();
                    // Exchange index server clouds are excluded from the engines to pick from.
                    if (exchangeIndexServerClouds?.Count > 0)
                    {
                        excepClouds.AddRange(exchangeIndexServerClouds.Keys);
                    }

                    // Candidates need a non-empty HostName and an IndexEngineType containing SOLR.
                    String condition = string.Format(" {0} IS NOT NULL  AND {0} <> '' AND {1} LIKE '%SOLR%' AND {2} NOT IN ({3})", DM2WebDB.dmFastServer.Columns_GetFastServers.HostName.ToString(),
                        DM2WebDB.dmFastServer.Columns_GetFastServers.IndexEngineType.ToString(),
                        DM2WebDB.dmFastServer.Columns_GetFastServers.CloudID.ToString(),
                        String.Join(",", excepClouds));
                    DataRow[] entRows = entTbl.Select(condition);
                    if (entRows != null && entRows.Count() > 0)
                    {

                        int numCis = entRows.Count();
                        // With 3 candidates and index 4, row 4 % 3 = 1 is used, and the next pick
                        // starts from 5.
                        int ciPosition = index % numCis;
                        engineName = entRows.ElementAt(ciPosition).Field<String>(DM2WebDB.dmFastServer.Columns_GetFastServers.EngineName.ToString());
                        this.ServerName = entRows.ElementAt(ciPosition).Field<String>(DM2WebDB.dmFastServer.Columns_GetFastServers.HostName.ToString());
                        returnValue = true;
                        index++;
                    }
                    else
                    {
                        getLogger().DebugLvl(MY_NAME, 3, "No matching rows were found");
                    }
                }
                return returnValue;
            }
            // A given engine name is left as is and false is returned; validation then fails,
            // because it calls this only after populateServerName has failed.
            getLogger().DebugLvl(MY_NAME, 3, "Engine name is not empty. engineName : [{0}]", engineName);
            return returnValue;
        }
    }
}
