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
    }
}
