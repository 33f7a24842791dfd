// Stand-in for the management server's index-server tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmFastServer
    {
        public enum Columns_GetFastServers
        {
            FastServerHostName,
            FSName,
            ClientId,
            ClientName,
            CloudId,
            BasePort,
            Version,
            SERVER_URL,
            CLIENT_ID,
            CLIENT_NAME,
            CLOUD_ID,
            SHARD_BASE_PORT,
            CLIENT_HOSTNAME,
            CLIENT_VERSIONNAME,
            SERVER_NAME,
            INDEX_SERVER_CLIENT_ID,
            SEC_ANALYTICS_ENGINE_SERVER_TYPE,
            IDA_TYPE,
            IndexServerEngineName,
            EngineName,
            CloudID,
            IndexEngineType,
            Port,
            HostName,
            CIServerURL,
            ClientID
        }

        public enum Columns_GetPrefferedClients
        {
            CLOUD_ID,
            CLIENT_ID,
            TotalCvShardsCount
        }

        public enum Columns_GetShareNamePair
        {
            DLEDIR,
            FASTSERVERDIR
        }

        // Column of the result -> attribute of an indexServer row of stubs/data; int columns are typed int.
        private static readonly Dictionary<Columns_GetFastServers, string> ServerColumns = new Dictionary<Columns_GetFastServers, string>
        {
            { Columns_GetFastServers.SERVER_NAME, "engineName" }, { Columns_GetFastServers.SERVER_URL, "url" },
            { Columns_GetFastServers.CLOUD_ID, "#cloudId" }, { Columns_GetFastServers.CLIENT_ID, "#clientId" },
            { Columns_GetFastServers.CLIENT_NAME, "clientName" }, { Columns_GetFastServers.CLIENT_HOSTNAME, "hostName" },
            { Columns_GetFastServers.CLIENT_VERSIONNAME, "version" }, { Columns_GetFastServers.SHARD_BASE_PORT, "#port" },
            { Columns_GetFastServers.INDEX_SERVER_CLIENT_ID, "#clientId" }, { Columns_GetFastServers.IDA_TYPE, "#engineType" },
            { Columns_GetFastServers.SEC_ANALYTICS_ENGINE_SERVER_TYPE, "#engineType" }, { Columns_GetFastServers.CIServerURL, "url" },
            { Columns_GetFastServers.ClientID, "#clientId" }, { Columns_GetFastServers.ClientName, "clientName" },
            { Columns_GetFastServers.CloudID, "#cloudId" }, { Columns_GetFastServers.HostName, "url" },
            { Columns_GetFastServers.FastServerHostName, "hostName" }, { Columns_GetFastServers.FSName, "engineName" },
            { Columns_GetFastServers.EngineName, "engineName" }, { Columns_GetFastServers.IndexServerEngineName, "engineName" },
            { Columns_GetFastServers.IndexEngineType, "indexEngineType" }, { Columns_GetFastServers.Version, "version" },
            { Columns_GetFastServers.Port, "#port" }, { Columns_GetFastServers.BasePort, "#port" },
            { Columns_GetFastServers.CloudId, "#cloudId" }, { Columns_GetFastServers.ClientId, "#clientId" }
        };

        public static dmFastServer instance()
        {
            return new dmFastServer();
        }

        internal static List<Dictionary<string, string>> Servers()
        {
            return WebDbStore.Select("indexServer");
        }

        internal static DataTable ServersTable(IEnumerable<Dictionary<string, string>> servers)
        {
            DataTable t = new DataTable("FastServers");
            foreach (KeyValuePair<Columns_GetFastServers, string> c in ServerColumns)
                t.Columns.Add(c.Key.ToString(), c.Value.StartsWith("#") ? typeof(int) : typeof(string));
            foreach (Dictionary<string, string> s in servers)
                t.Rows.Add(ServerColumns.Values.Select(v => v.StartsWith("#") ? (object)WebDbStore.Int(s, v.Substring(1)) : WebDbStore.Str(s, v)).ToArray());
            return t;
        }

        /// <summary>The legacy search engines; the index servers of a role are not of this table.</summary>
        public DataTable GetFastServers(bool includeNonAdminNodes = true, bool getAppType = true, bool isCIPage = false, string userGUID = null)
        {
            return ServersTable(Servers().Where(IsLegacy));
        }

        /// <summary>A legacy search engine: role "Search", or no role of its own nor of its cloud, whose cloud is of no server type
        /// (an index server's nodes get their roles from cloudRole; a cloud the code creates has its server type).</summary>
        internal static bool IsLegacy(Dictionary<string, string> s)
        {
            int cloudId = WebDbStore.Int(s, "cloudId");
            return WebDbStore.Str(s, "role") == "Search" || (string.IsNullOrEmpty(WebDbStore.Str(s, "role")) && !WebDbStore.Select("cloudRole", "cloudId", cloudId).Any()
                && string.IsNullOrEmpty(WebDbStore.Value("cloud", "serverType", "cloudId", cloudId)));
        }

        public DataTable GetAnalyticsEngineByType(string type, int userId)
        {
            // A node of the role, or a node of a cloud that holds the role (cloudRole rows).
            string roleId = WebDbStore.Value("roleMaster", "roleId", "roleName", type);
            return ServersTable(Servers().Where(s => string.Equals(WebDbStore.Str(s, "role"), type, StringComparison.OrdinalIgnoreCase)
                || (roleId != null && WebDbStore.Find("cloudRole", "cloudId", WebDbStore.Str(s, "cloudId"), "roleId", roleId) != null)));
        }

        public DataTable GetPreferredClientsForCloudId(int cloudId, string type, DM2WebLib.DM2PreferredClientSortClause sortClause)
        {
            DataTable t = WebDbStore.NewTable(Columns_GetPrefferedClients.CLIENT_ID.ToString(), typeof(int), Columns_GetPrefferedClients.CLOUD_ID.ToString(), typeof(int), Columns_GetPrefferedClients.TotalCvShardsCount.ToString(), typeof(int));
            foreach (Dictionary<string, string> s in WebDbStore.Select("indexServer", "cloudId", cloudId).Where(s => string.IsNullOrEmpty(type) || string.Equals(WebDbStore.Str(s, "role"), type, StringComparison.OrdinalIgnoreCase)))
                t.Rows.Add(WebDbStore.Int(s, "clientId"), cloudId, WebDbStore.Int(s, "shards"));
            return t;
        }

        // The index directory of the client's index server; a client with none gets the product's default folder (AnalyticsIndex under its home).
        public string GetDefaultAnalyticsIndexPath(int clientId, string subFolder = "")
        {
            string dir = WebDbStore.Value("indexServer", "indexDirectory", "clientId", clientId)
                ?? (WebDbStore.Find("client", "id", clientId) == null ? null : System.IO.Path.Combine(DM2WebLib.dmConf.getGalaxyHomeDir(), "AnalyticsIndex"));
            return string.IsNullOrEmpty(subFolder) || dir == null ? dir : System.IO.Path.Combine(dir, subFolder);
        }

        public int getCloudIdForSubClient(int subclientId)
        {
            return WebDbStore.IntValue("subclient", "cloudId", "id", subclientId);
        }

        public DataTable GetShareNamePair(int clientId, int appTypeId)
        {
            DataTable t = WebDbStore.NewTable(Columns_GetShareNamePair.DLEDIR.ToString(), typeof(string), Columns_GetShareNamePair.FASTSERVERDIR.ToString(), typeof(string));
            foreach (Dictionary<string, string> s in WebDbStore.Select("shareNamePair", "clientId", clientId, "appTypeId", appTypeId))
                t.Rows.Add(WebDbStore.Str(s, "dleDir"), WebDbStore.Str(s, "fastServerDir"));
            return t;
        }

        /// <summary>Whether the cloud is an Exchange index-server cloud (its mailbox subtype is set in the data).</summary>
        public static bool IsExchangeIndexServerCloud(int cloudId, out DM2WebLib.SearchProviderSubType subType)
        {
            int value = WebDbStore.IntValue("indexServer", "exchangeSubType", "cloudId", cloudId);
            subType = (DM2WebLib.SearchProviderSubType)value;
            return value != 0;
        }

        /// <summary>The same, with the subtype passed by ref (generic only to stand beside the out form).</summary>
        public static bool IsExchangeIndexServerCloud<T>(int cloudId, ref T subType)
        {
            bool exchange = IsExchangeIndexServerCloud(cloudId, out DM2WebLib.SearchProviderSubType value);
            subType = (T)(object)value;
            return exchange;
        }

        public Dictionary<int, DM2WebLib.SearchProviderSubType> GetExchangeIndexServerClouds()
        {
            Dictionary<int, DM2WebLib.SearchProviderSubType> clouds = new Dictionary<int, DM2WebLib.SearchProviderSubType>();
            foreach (Dictionary<string, string> s in Servers().Where(s => WebDbStore.Int(s, "exchangeSubType") != 0))
                clouds[WebDbStore.Int(s, "cloudId")] = (DM2WebLib.SearchProviderSubType)WebDbStore.Int(s, "exchangeSubType");
            return clouds;
        }

        private static DM2ContentIndexingMsg.CIServer ToCIServer(Dictionary<string, string> s)
        {
            return new DM2ContentIndexingMsg.CIServer
            {
                cIServerURL = WebDbStore.Str(s, "url"), clientId = WebDbStore.Int(s, "clientId"), clientName = WebDbStore.Str(s, "clientName"), cloudID = WebDbStore.Int(s, "cloudId"),
                hostName = WebDbStore.Str(s, "hostName"), basePort = WebDbStore.Int(s, "port"), engineName = WebDbStore.Str(s, "engineName"), version = WebDbStore.Str(s, "version"),
                indexServerClientId = WebDbStore.Int(s, "clientId"), context = WebDbStore.Str(s, "context"), isMultiNodeDataSource = WebDbStore.Str(s, "multiNode") == "1",
                collections = WebDbStore.List(s, "collections"),
                serverType = Enum.TryParse(WebDbStore.Str(s, "serverType"), out AppMsg.CloudServerType type) ? type : default(AppMsg.CloudServerType)
            };
        }

        /// <summary>The index server holding the download center's packages (role "Download Center").</summary>
        public DM2ContentIndexingMsg.CIServer getDownloadCenterSearchServer()
        {
            Dictionary<string, string> s = WebDbStore.Find("indexServer", "role", "Download Center");
            return s == null ? null : ToCIServer(s);
        }

        /// <summary>The index servers of the role (all roles when empty) in the subclient's cloud, or in the given cloud, with the subclient's core (its URL names the first; a stored core name carries the role's prefix).</summary>
        public List<DM2ContentIndexingMsg.CIServer> getEngineInfoByRole(int subclientId, string role, string prefix, int cloudId, DM2ContentIndexingMsg.CIServers ciServers = null, int? includeSearchEngine = null)
        {
            int cloud = cloudId > 0 ? cloudId : getCloudIdForSubClient(subclientId);
            List<string> cores = WebDbStore.Select("collection", "coreId", WebDbStore.IntValue("subclient", "coreId", "id", subclientId)).Select(c => WebDbStore.Str(c, "coreName")).ToList();
            return Servers().Where(s => WebDbStore.Int(s, "cloudId") == cloud && (string.IsNullOrEmpty(role) || string.Equals(WebDbStore.Str(s, "role"), role, StringComparison.OrdinalIgnoreCase)
                || (includeSearchEngine == 1 && WebDbStore.Str(s, "role") == "Search"))).Select(ToCIServer).Select(s => { if (cores.Count > 0) { s.collections = cores; s.cIServerURL += "/solr/" + cores[0]; } return s; }).ToList();
        }

        /// <summary>The index servers of the clouds that manage the Exchange virtual cloud (its cloud row lists them in managedBy).</summary>
        public static List<DM2ContentIndexingMsg.CIServer> AppGetExchangeVirtualClouds(int cloudId)
        {
            List<string> managers = WebDbStore.List(WebDbStore.Find("cloud", "cloudId", cloudId), "managedBy");
            return Servers().Where(s => managers.Contains(WebDbStore.Str(s, "cloudId"))).Select(ToCIServer).ToList();
        }

        /// <summary>The entity-extraction index servers of the clouds.</summary>
        public DataTable GetEntityExtractionServers(List<int> cloudIds)
        {
            return ServersTable(Servers().Where(s => cloudIds.Contains(WebDbStore.Int(s, "cloudId")) && string.Equals(WebDbStore.Str(s, "role"), "Entity Extraction", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The index servers of the role whose client has the package installed.</summary>
        public DataTable GetAnalyticsEngineOfSimPackageType(int simPackageId, string roleType, object appType)
        {
            return ServersTable(Servers().Where(s => string.Equals(WebDbStore.Str(s, "role"), roleType, StringComparison.OrdinalIgnoreCase)
                && new dmClient().IsPackageInstalled(WebDbStore.Int(s, "clientId"), simPackageId)));
        }
    }
}
