/*
 * Pushes field changes for folder documents straight to a datasource's index core over HTTP.
 * BulkUpdateFolderInfoTags reads the core's address from the datasource record. Then, for each
 * batch of folder paths, it asks FindDocumentIds for the matching content ids and posts atomic set
 * updates with an immediate commit. Errors are logged and turned into false rather than thrown.
 */
using AppMsg;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2WebDB.sea;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Updates folder documents in the datasource's index core directly (in line with the request)
    /// instead of through an index server task. One bulk update runs at a time.
    /// </summary>
    public class DM2InlineIndexManager
    {
        /// <summary>
        /// Created eagerly, and the private constructor allows no other instance, so every caller
        /// shares the one updateLock.
        /// </summary>
        private static readonly DM2InlineIndexManager instance = new DM2InlineIndexManager();
        private readonly object updateLock = new object();

        private DM2InlineIndexManager()
        {
        }

        public static DM2InlineIndexManager getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Sets the fields on the documents of the folders (matched by path) of one datasource, in
        /// batches. False when the core cannot be reached or a batch fails, so the caller can fall
        /// back to the index server task.
        /// </summary>
        public bool BulkUpdateFolderInfoTags(EDiscoveryOperation operation, List<CVCentralIndexItem> items, List<NameValueMap> fields, EvDebugDM2Wrapper logger, int batchSize)
        {
            string function = "DM2InlineIndexManager:BulkUpdateFolderInfoTags";
            // Only the first item's groupId is read, so every item is treated as part of that
            // datasource. Null or empty item or field lists, or a non-numeric groupId, give false.
            if (!(items?.Count > 0) || !(fields?.Count > 0) || !int.TryParse(items[0].groupId, out int datasourceId))
            {
                return false;
            }

            lock (updateLock)
            {
                try
                {
                    DataTable dt = new dbDatasourceHandler().GetDataSourceInfo(datasourceId, 0);
                    DataSourceInfo dsInfo = dt?.Rows.Count > 0 ? DatasourceHandler.ConvertDataRowToDatsourceInfo(dt.Rows[0], true) : null;
                    string coreUrl = dsInfo?.solrUrl;
                    if (string.IsNullOrEmpty(coreUrl))
                    {
                        logger.DebugLvl(function, 2, $"No index core found for datasource [{datasourceId}]");
                        return false;
                    }

                    // Items without a cloudItemId are skipped, and a batchSize below 1 becomes 1.
                    // For example, 250 items with batchSize 100 make batches of 100, 100 and 50.
                    // If no item has a cloudItemId, the loop does not run and the result is true.
                    foreach (CVCentralIndexItem[] batch in items.Where(i => !string.IsNullOrEmpty(i.cloudItemId)).Chunk(Math.Max(1, batchSize)))
                    {
                        // A positive multinodeDSId means the core is shared, so the query is
                        // narrowed to this datasource; 0 adds no datasource filter.
                        List<string> ids = FindDocumentIds(coreUrl, batch.Select(i => i.cloudItemId).ToList(), dsInfo.multinodeDSId > 0 ? datasourceId : 0);
                        // A batch with no matches ends the whole update, but batches already
                        // committed stay updated.
                        if (!(ids?.Count > 0))
                        {
                            logger.DebugLvl(function, 5, $"Folders of datasource [{datasourceId}] not found in the index core");
                            return false;
                        }

                        // Builds one atomic update per document, keyed by its content id, with
                        // each field as {"set": value}. Fields with blank names are left out.
                        JArray updates = new JArray(ids.Select(id =>
                        {
                            JObject doc = new JObject(new JProperty(EdiscoveryHelper.CONTENT_ID, id));
                            fields.Where(f => !string.IsNullOrWhiteSpace(f.name)).ToList().ForEach(f => doc.Add(new JProperty(f.name, new JObject(new JProperty("set", f.value)))));
                            return doc;
                        }));
                        // commit=true makes each batch visible in the core as soon as it is
                        // posted.
                        HttpUtil.HttpResp resp = HttpUtil.HttpPostString(new HttpUtil.HttpReq()
                        {
                            inputUrl = HttpUtil.CombineUrl(coreUrl, "/update?commit=true&wt=json"),
                            contentType = "application/json",
                            bodyData = updates.ToString()
                        });
                        if (resp.statusCode != HttpStatusCode.OK)
                        {
                            logger.DebugLvl(function, 2, $"Update of [{ids.Count}] documents for operation [{operation}] failed with [{resp.statusCode}]: {resp.responseString}");
                            return false;
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Lookup, parsing and HTTP errors all end up here: they are logged and
                    // reported as false.
                    logger.logException(function, ex);
                    return false;
                }
            }
        }

        /// <summary>Content ids of the documents at the given paths (of the datasource in a shared core); null when the query fails.</summary>
        private static List<string> FindDocumentIds(string coreUrl, List<string> paths, int datasourceId)
        {
            // Paths are quoted for the query with backslashes and quotes escaped and joined with
            // OR. For example, C:\a"b becomes "C:\\a\"b".
            string fq = $"{EdiscoveryHelper.FIELD_FILE_PATH}:({string.Join(" OR ", paths.Select(p => "\"" + p.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""))})";
            HttpUtil.HttpResp resp = HttpUtil.HttpGet(new HttpUtil.HttpReq()
            {
                inputUrl = HttpUtil.CombineUrl(coreUrl, "/select?q=*:*&wt=json&fl=" + EdiscoveryHelper.CONTENT_ID + "&rows=" + paths.Count
                    + "&fq=" + WebUtility.UrlEncode(fq) + (datasourceId > 0 ? "&fq=" + WebUtility.UrlEncode("data_source:" + datasourceId) : string.Empty))
            });
            if (resp.statusCode != HttpStatusCode.OK)
            {
                return null;
            }
            // A response without docs gives an empty list, which the caller treats as not found;
            // documents without a content id are dropped.
            return (JObject.Parse(resp.responseString)["response"]?["docs"] as JArray ?? new JArray())
                .Select(d => (string)d[EdiscoveryHelper.CONTENT_ID]).Where(id => !string.IsNullOrEmpty(id)).ToList();
        }
    }
}
