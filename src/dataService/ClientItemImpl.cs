/*
 * Loads every client row from the database into a response list and into the shared name, id and
 * GUID lookup kept by ClientNameUtil, and answers name and id lookups from that lookup. The static
 * constructor calls Load on first use of the class. Load runs the full fetch only while
 * ClientsFetched is false. During a fetch, OnClientCallback is handed to ClientNameUtil so that a
 * single id can later be read from the database and added on its own. GetClientsInfo is separate
 * from the cache: it pages client-name suggestions for the logged-in user, with a filter chosen by
 * site mode.
 */
using System;
using DM2ContentIndexingMsg;
using System.Data;
using System.Collections.Generic;
using DM2WebLib;
using CvEntitiesMsg;
using com.pelvevel.biz.security;

namespace com.pelvevel.biz.dataService
{
    /// <summary>
    /// DataServiceImpl reaches this class when a request names "ClientItem", since it appends
    /// "Impl" to the name.
    /// </summary>
    public class ClientItemImpl : IDataService
    {
        /// <summary>
        /// Set true only after PopulateClients has added every row. If the query or a parse throws
        /// first, it stays false and the next Load fetches again. It is static, so it is shared by
        /// every instance.
        /// </summary>
        public static bool ClientsFetched = false;

        void IDataService.execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            executeIt(ref resp, ccn, userGUID);
        }

        /// <summary>
        /// Creates the lists only when they are missing, so entries already in resp are kept and
        /// the clients are appended after them.
        /// </summary>
        private void executeIt(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
                resp.errList = new List<Error>();

            if (resp.listOfClient == null)
                resp.listOfClient = new List<ClientItem>();

            PopulateClients(ref resp, ccn, userGUID);
        }

        private void PopulateClients(ref DataServiceResp resp, int ccn, string userGUID)
        {       
            // Columns below are addressed by casting an ordinal to dmClient.Columns and using that
            // member's name as the column name.
            DataTable clients = new DM2WebDB.dmClient().GetAllClients();
            ClientItem clientItemObj = null;

            // The callback is registered again on every fetch, before any row is added to the
            // lookup.
            DM2WebLib.Utils.ClientNameUtil.RegisterClientCallback(new DM2WebLib.Utils.ClientNameUtil.ClientCallback(OnClientCallback));
            foreach (DataRow r in clients.Rows)
            {
                clientItemObj = new ClientItem();
                // The id column is parsed as UInt32. A non-numeric or negative value throws, stops
                // the loop and leaves ClientsFetched false.
                clientItemObj.id = UInt32.Parse(r[((DM2WebDB.dmClient.Columns)0).ToString()].ToString());
                clientItemObj.name = r[((DM2WebDB.dmClient.Columns)1).ToString()].ToString();
                string clientGUID = r[((DM2WebDB.dmClient.Columns)32).ToString()].ToString();
                // Each row goes into the shared lookup as well as into the response list, so name
                // and id lookups work without holding the response.
                DM2WebLib.Utils.ClientNameUtil.addEntry(clientItemObj.name, clientItemObj.id, clientGUID);
                resp.listOfClient.Add(clientItemObj);
            }
            ClientsFetched = true;
        }

        /// <summary>
        /// Fetches one client's name and GUID with two separate queries and adds them to the shared
        /// lookup. An empty result falls back to the id as text: for id 42 with no stored name, the
        /// entry becomes name "42".
        /// </summary>
        public static void OnClientCallback(int clientId)
        {
            DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("ClientItemImpl::OnClientCallback", 5,
                string.Format("Missing client [{0}] in cache.. Updating the cache from DB",clientId));

            string clientName = new DM2WebDB.dmClient().GetClientName(clientId);
            string clientGuid = new DM2WebDB.dmClient().GetClientGUID(clientId);
            if (string.IsNullOrEmpty(clientName))
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("ClientItemImpl::OnClientCallback", 5,
                    string.Format("Could not get client Name for Id [{0}]. Updating the cache with id as name", clientId));
                clientName = string.Format("{0}", clientId);
            }
            if(string.IsNullOrEmpty(clientGuid))
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("ClientItemImpl::OnClientCallback", 5,
                    string.Format("Could not get client GUID for Id [{0}]. Updating the cache with id as GUID", clientId));
                clientGuid = string.Format("{0}", clientId);
            }
            DM2WebLib.Utils.ClientNameUtil.addEntry(clientName, (uint)clientId, clientGuid);
        }
        /// <summary>
        /// Builds a fresh response, runs the full fetch with ccn -1 and an empty user GUID, and
        /// returns only the client list. Each call queries the database again and re-adds every
        /// entry to the lookup.
        /// </summary>
        public static List<ClientItem> getClients()
        {
            DataServiceResp resp = new DataServiceResp();
            ClientItemImpl impl = new ClientItemImpl();
            impl.executeIt(ref resp,-1,"");
            return resp.listOfClient;

        }
        public void refresh()
        {
        }
        /// <summary>
        /// The type initializer tries to fill the cache on first use of the class; if that load
        /// fails, the flag stays false and a later Load tries again.
        /// </summary>
        static ClientItemImpl()
        {
            try
            {
                Load();
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("ClientItemImpl::ClientItemImpl", 5,
                    string.Format("Initial client load failed [{0}]", ex.Message));
            }
        }
        /// <summary>
        /// Only the flag guards this. Once a fetch has finished, later calls do nothing.
        /// </summary>
        public static void Load()
        {
            if (!ClientsFetched)
            {
                getClients();
            }
        }
        /// <summary>
        /// The answer comes from the ClientNameUtil lookup, so it reflects what fetches and
        /// callbacks have added so far.
        /// </summary>
        public static string getClientName(uint value)
        {
            return DM2WebLib.Utils.ClientNameUtil.getClientName(value);
        }
        public static UInt32 getClientId(string name)
        {
            return DM2WebLib.Utils.ClientNameUtil.getClientId(name);
        }

        /// <summary>
        /// Returns one page of client-name suggestions for the logged-in user. COMPLIANCE maps to
        /// the VIEW_ALL filter and ENDUSER to CVX_EXCH_MBX; any other mode passes 0.
        /// </summary>
        public CustodianAssetInfo GetClientsInfo(SiteMode site, string name, int offset, int pageSize, bool exactMatch = false)
        {
            List<GenericEntity> list = new List<GenericEntity>();
            int clientFilterType = 0;
            if (site == SiteMode.COMPLIANCE)
            {
                clientFilterType = (int)DM2WebDB.dmClient.UserClientFilterType.VIEW_ALL;
            }
            else if (site == SiteMode.ENDUSER)
            {
                clientFilterType = (int)DM2WebDB.dmClient.UserClientFilterType.CVX_EXCH_MBX;
            }
            else
            {
                clientFilterType = 0;
            }


            CvEntitiesMsg.UserEntity userInfo = null;
            // The user id read here is what limits the suggestions to the clients this user may
            // see.
            LogInInfo.GetLoggedInUserInfo(out userInfo);


            // name, exactMatch, pageSize and offset are passed straight through to the query.
            DataTable clientInfo = new DM2WebDB.dmClient().getClientNameSuggestions(name, userInfo.userId,
                            clientFilterType, pageSize, offset, exactMatch);

            foreach (DataRow row in clientInfo.Rows)
            {
                GenericEntity genericEntity = new GenericEntity();
                // Rows are read by column name. Field<Int32> throws if "id" is null or is not an
                // Int32.
                genericEntity.clientId = row.Field<Int32>("id");
                genericEntity.clientName = row.Field<string>("name");
                list.Add(genericEntity);
            }
            // An empty result table still returns an object, holding an empty galaxyEntity list.
            CustodianAssetInfo custodians = new CustodianAssetInfo();
            custodians.galaxyEntity = list;
            return custodians;
        }
    }
}
