using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CVCICliWrapper;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.Security;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.common;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.sea
{
    // Shared helpers of the search engine analytics classes: engine lookup, the engine's URLs and JSON handling.
    public class SEACommonUtils
    {
        private const string SEA_ROLE = "Data Analytics";
        private const string SOLR = "solr";
        private const string REST = "rest";
        private const string SERVLET = "seaservlet";

        public static List<CIServer> getListOfSEAServers()
        {
            return AnalyticsEngineImpl.GetServers(SEA_ROLE);
        }

        public static CIServer getSEAServer(int cloudId)
        {
            return AnalyticsEngineImpl.GetServers(SEA_ROLE, cloudId)?.FirstOrDefault() ?? AnalyticsEngineImpl.GetLeaderNode(cloudId);
        }

        // The node of the given client when it belongs to the cloud, else any node of the cloud.
        public static CIServer getSEAServer(int cloudId, int clientId)
        {
            CIServer server = clientId > 0 ? AnalyticsEngineImpl.GetCIServerByClientAndCloudId(cloudId, clientId) : null;
            return server ?? getSEAServer(cloudId);
        }

        // The engine of the cloud among those the user may use; null when the user has none there.
        public static CIServer getSEAServerForUser(int cloudId, int userId)
        {
            return CIServerImpl.getAnalyticsEngineByType(SEA_ROLE, userId)?.FirstOrDefault(s => s.cloudID == cloudId);
        }

        public static List<int> GetClientIdsForCloudId(int cloudId)
        {
            return AnalyticsEngineImpl.GetServers(cloudId)?.Select(s => s.clientId).ToList() ?? new List<int>();
        }

        // First client of the cloud in the order the sort clause gives; 0 when the cloud has none.
        public static int getPreferredClientIDForCloudId(int cloudId, string roleName, DM2PreferredClientSortClause sortClause)
        {
            return CIServerImpl.GetPreferredClientsForCloudId(cloudId, roleName, sortClause).Select(c => c.ClientId).FirstOrDefault();
        }

        public static string getSolrBaseURL(string serverUrl)
        {
            return HttpUtil.CombineUrl(serverUrl, SOLR);
        }

        public static string getSolrBaseURL(int cloudId)
        {
            return GetSolrBaseUrl(cloudId, 0);
        }

        public static string GetSolrBaseUrl(int cloudId, int clientId)
        {
            return getSolrBaseURL(getSEAServer(cloudId, clientId)?.cIServerURL);
        }

        public static string getRestBaseURL(string serverUrl)
        {
            return HttpUtil.CombineUrl(getSolrBaseURL(serverUrl), REST);
        }

        public static string getRestBaseURL(int cloudId, int clientId)
        {
            return getRestBaseURL(getSEAServer(cloudId, clientId)?.cIServerURL);
        }

        public static string getServletURL(string serverUrl)
        {
            return HttpUtil.CombineUrl(getSolrBaseURL(serverUrl), SERVLET);
        }

        public static string getSolrCoreURL(string serverUrl, string coreName)
        {
            return HttpUtil.CombineUrl(getSolrBaseURL(serverUrl), coreName);
        }

        public static string getSolrCoreURL(int cloudId, string coreName, int clientId = 0)
        {
            return getSolrCoreURL(getSEAServer(cloudId, clientId)?.cIServerURL, coreName);
        }

        public static string getSolrCoreAdminPingURL(string serverUrl, string coreName)
        {
            return HttpUtil.CombineUrl(getSolrCoreURL(serverUrl, coreName), "admin/ping");
        }

        public static string getSolrCoreSchemaUrl(string serverUrl, string coreName)
        {
            return HttpUtil.CombineUrl(getSolrCoreURL(serverUrl, coreName), "schema");
        }

        public static string getSolrCollectionConfigUrl(string serverUrl, string coreName)
        {
            return HttpUtil.CombineUrl(getSolrCoreURL(serverUrl, coreName), "config");
        }

        public static bool SeaPingCheck(CIServer server)
        {
            return server != null && SeaPingCheck(server.cIServerURL);
        }

        public static bool SeaPingCheck(string serverUrl)
        {
            return !string.IsNullOrWhiteSpace(serverUrl) && HttpUtil.PingCheck(HttpUtil.CombineUrl(getRestBaseURL(serverUrl), "ping"));
        }

        // Reads one list of the schema API (fields, dynamicFields, ...) from the core's schema URL; null when the engine gives none.
        public static JArray retrieveSchemaFields(string schemaUrl, string fieldsKey)
        {
            string errorResp = string.Empty;
            string resp = HttpUtil.Get(HttpUtil.CombineUrl(schemaUrl, fieldsKey.ToLowerInvariant()), ref errorResp);
            if (string.IsNullOrWhiteSpace(resp) || !string.IsNullOrWhiteSpace(errorResp))
            {
                LogUtil.getLogger().DebugLvl("SEACommonUtils:retrieveSchemaFields", 1, "No [{0}] from [{1}]: {2}", fieldsKey, schemaUrl, GetUnformattedPrintString(errorResp));
                return null;
            }
            return JObject.Parse(resp)[fieldsKey] as JArray;
        }

        public static bool IsJTokenNullOrEmpty(JToken token)
        {
            return token == null ||
                   (token.Type == JTokenType.Array && !token.HasValues) ||
                   (token.Type == JTokenType.Object && !token.HasValues) ||
                   (token.Type == JTokenType.String && token.ToString() == string.Empty) ||
                   token.Type == JTokenType.Null;
        }

        public static string GetUnformattedPrintString(object value)
        {
            return HttpUtil.GetUnformattedPrintString(value?.ToString());
        }

        public static string SerializeJson<T>(T value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        // One CSV line: values are joined by the delimiter and wrapped in the qualifier when asked to, or when they hold the delimiter, the qualifier or a line break; a qualifier inside a value is doubled.
        public static string GetLine(List<string> values, string delimiter, string qualifier, bool alwaysEncapsulate)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < values.Count; i++)
            {
                string value = values[i] ?? string.Empty;
                if (alwaysEncapsulate || value.Contains(delimiter) || value.Contains(qualifier) || value.Contains('\n') || value.Contains('\r'))
                {
                    value = qualifier + value.Replace(qualifier, qualifier + qualifier) + qualifier;
                }
                if (i > 0)
                {
                    line.Append(delimiter);
                }
                line.Append(value);
            }
            return line.ToString();
        }

        public static SETemplateType ParseTemplateType(string templateType)
        {
            return (SETemplateType)Enum.Parse(typeof(SETemplateType), templateType, true);
        }

        // Connection details of a remote management server's database from its stored access info: username, password (still encrypted), url and driver.
        public static Dictionary<string, string> GetPopulatedCommcellDetails(string sqlAccessInfo, string hostName, string sqlInstance)
        {
            var dbInfo = dmConf.GetDecryptStringSqlAccessInfo(sqlAccessInfo);
            return new Dictionary<string, string>
            {
                { "username", dbInfo?.sUser },
                { "password", dbInfo?.sCred },
                { "url", string.Format("jdbc:sqlserver://{0};instanceName={1};databaseName={2}", hostName, sqlInstance, "CommServ") },
                { "driver", "com.microsoft.sqlserver.jdbc.SQLServerDriver" }
            };
        }

        // Looks the user's SID up in the directory of the given domain; empty when the directory refuses the service account.
        public static string retrieveUserSidFromAD(string userAlias, string userGuid, DomainInfo domain)
        {
            if (domain == null || string.IsNullOrWhiteSpace(userAlias))
            {
                return string.Empty;
            }
            using (Authenticator security = SearchUtils.AuthenticateUser(userAlias, domain))
            {
                if (security == null)
                {
                    LogUtil.getLogger().DebugLvl("SEACommonUtils:retrieveUserSidFromAD", 1, "No directory lookup of user [{0}]", userGuid);
                    return string.Empty;
                }
                return security.UserSID;
            }
        }

        // Sends the XML to the client; errorResp carries the client's reply XML on success and the failure text otherwise.
        public static DM2ContentIndexingMsg.Error sendRemoteMessageToClient(int clientId, int messageType, string inputXml, ref string errorResp)
        {
            int returnCode = 0;
            string outputXml = string.Empty;
            bool sent;
            using (ManagedCVAnalyticsOperation operation = new ManagedCVAnalyticsOperation())
            {
                sent = operation.ciSendRemoteMessage(clientId, messageType, ref returnCode, inputXml, ref outputXml);
            }
            errorResp = outputXml;
            if (!sent || returnCode != 0)
            {
                return utils.AddMsgError(returnCode != 0 ? returnCode : 10831, string.Format("Sending message to client [{0}] failed: {1}", clientId, outputXml), "SEACommonUtils:sendRemoteMessageToClient");
            }
            return new DM2ContentIndexingMsg.Error();
        }
    }
}
