// Stand-in for the management server's index collections tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbCollectionHandler
    {
        public enum ESECommcell
        {
            iSEAdvErrorCode,
            vcSEAdvErrorMessage,
            iID,
            iClientId,
            vcCommcellAlias,
            vcCCHostName,
            vcCommcellGUID,
            iFlags,
            vcSqlInstance,
            vcSqlAccessInfo,
            vcProxyClientName,
            vcProxyHostName,
            iProxyPortNumber,
            iIsRemoteConfigured
        }

        // A collection (core) row: coreId, coreName, actualCoreName, clientId, cloudId, description, schemaType, attribute, dsType, ownerId, datasourceId.
        // A name is taken once per cloud: each cloud's index servers hold their own collections (a role's fixed name, e.g. dc, on each).
        public int CreateCollection(string collectionName, int clientId, int cloudId, int userId, string description, string schemaType, int attribute, object dsType, ref int errorCode, ref string errorMsg)
        {
            if (WebDbStore.Find("collection", "coreName", collectionName, "cloudId", cloudId) != null)
            {
                errorCode = 9409;
                errorMsg = "Collection " + collectionName + " exists";
                return 0;
            }
            int coreId = WebDbStore.NewId("collection", "coreId");
            WebDbStore.Insert("collection", "coreId", coreId, "coreName", collectionName, "actualCoreName", collectionName, "clientId", clientId, "cloudId", cloudId,
                "ownerId", userId, "description", description, "schemaType", schemaType, "attribute", attribute, "dsType", Convert.ToString(dsType));
            errorCode = 0;
            errorMsg = string.Empty;
            return coreId;
        }

        public bool IsCollectionExists(string collectionName)
        {
            return WebDbStore.Find("collection", "coreName", collectionName) != null;
        }

        public void DeleteCollectionInfo(int coreId)
        {
            WebDbStore.Delete("collection", "coreId", coreId);
        }

        public int GetDataSourceId(int coreId)
        {
            return WebDbStore.IntValue("datasource", "ci_id", "CoreId", coreId);
        }

        public bool UpdateActualCoreName(int coreId, string actualCoreName)
        {
            return WebDbStore.Update("collection", new object[] { "coreId", coreId }, "actualCoreName", actualCoreName) > 0;
        }

        /// <summary>The commcells the search engine knows (all, or the one asked for); columns as ESECommcell.</summary>
        public DataTable GetSECommcell(int userId, int commcellId, bool isFlaReq)
        {
            List<object> intColumns = Enum.GetNames(typeof(ESECommcell)).Where(c => c.StartsWith("i")).SelectMany(c => new object[] { c, typeof(int) }).Concat(new object[] { ESECommcell.vcCommcellGUID, typeof(string) }).ToList();
            DataTable t = WebDbStore.EnumTable(typeof(ESECommcell), WebDbStore.Select("commcell").Where(c => commcellId == 0 || WebDbStore.Int(c, "iID") == commcellId), intColumns.ToArray());
            foreach (DataRow r in t.Rows.Cast<DataRow>().Where(r => r.IsNull(ESECommcell.iSEAdvErrorCode.ToString())))
                r[ESECommcell.iSEAdvErrorCode.ToString()] = 0;
            return t;
        }

        /// <summary>The web-console URL setting (column value) of the commcell whose database the connection string names with its stored user and password (none without them).</summary>
        public DataTable GetWebconsoleUrl(string url)
        {
            DataTable t = WebDbStore.NewTable("value", typeof(string));
            foreach (Dictionary<string, string> c in WebDbStore.Select("commcell").Where(c => url.StartsWith("server=" + WebDbStore.Str(c, "vcCCHostName") + "\\" + WebDbStore.Str(c, "vcSqlInstance") + ";", StringComparison.OrdinalIgnoreCase)
                && (WebDbStore.Str(c, "vcSqlAccessInfo") ?? string.Empty).Contains(":") && url.Contains(";uid=" + WebDbStore.Str(c, "vcSqlAccessInfo").Replace(":", ";pwd=") + ";")))
                t.Rows.Add(WebDbStore.Str(c, "webconsoleUrl"));
            return t;
        }

        /// <summary>The collections matching the non-empty core id, name, actual names, owner, client and cloud.</summary>
        public List<DM2ContentIndexingMsg.SECollectionInfo> GetCollections(int coreId, string coreName, List<string> actualCoreNames, int userId, int clientId, int cloudId)
        {
            return WebDbStore.Select("collection").Where(c => (coreId == 0 || WebDbStore.Int(c, "coreId") == coreId) && (string.IsNullOrEmpty(coreName) || WebDbStore.Str(c, "coreName") == coreName)
                && (actualCoreNames == null || actualCoreNames.Contains(WebDbStore.Str(c, "actualCoreName"))) && (userId == 0 || WebDbStore.Int(c, "ownerId") == userId)
                && (clientId == 0 || WebDbStore.Int(c, "clientId") == clientId) && (cloudId == 0 || WebDbStore.Int(c, "cloudId") == cloudId))
                .Select(c => new DM2ContentIndexingMsg.SECollectionInfo
                {
                    coreId = WebDbStore.Int(c, "coreId"), coreName = WebDbStore.Str(c, "coreName"), computedCoreName = WebDbStore.Str(c, "actualCoreName"), clientId = WebDbStore.Int(c, "clientId"),
                    cloudId = WebDbStore.Int(c, "cloudId"), attribute = WebDbStore.Int(c, "attribute"), ownerUserId = WebDbStore.Str(c, "ownerId")
                }).ToList();
        }
    }
}
