// Stand-in for the management server's archiving tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmArchiving
    {
        /// <summary>Writes the datasource id, name and pseudo-client type as properties of the archiving pseudo client.</summary>
        public bool SetPsedoClientProperties(int clientId, int datasourceId, string datasourceName, int clientType, int propertyType)
        {
            dmClient client = new dmClient();
            client.SetClientProperty(clientId, "Indexing datasource id", datasourceId.ToString());
            client.SetClientProperty(clientId, "Indexing datasource name", datasourceName);
            client.SetClientProperty(clientId, "Pseudo client type", clientType.ToString());
            return true;
        }

        /// <summary>The archiving pseudo clients the user may see (clients with the property "Indexing datasource id"), as an archiving clients response.</summary>
        public string GetArchivingClients(int userId)
        {
            AppMsg.GetArchivingClientsResponse resp = new AppMsg.GetArchivingClientsResponse { errorResp = new AppMsg.GenericResp(), archiveclientInfo = new List<AppMsg.ArchiveClientInfo>() };
            foreach (Dictionary<string, string> p in WebDbStore.Select("clientProp", "name", "Indexing datasource id"))
            {
                int clientId = WebDbStore.Int(p, "clientId");
                Dictionary<string, string> c = WebDbStore.Find("client", "id", clientId);
                if (c != null && new dmSecurity().CheckPermissionOnEntity(userId, 1, CvEntitiesMsg.EntityType.CLIENT, clientId))
                    resp.archiveclientInfo.Add(new AppMsg.ArchiveClientInfo { clientId = clientId, clientName = WebDbStore.Str(c, "name"), hostName = WebDbStore.Str(c, "hostName"), description = WebDbStore.Str(c, "description"),
                        IsArchiveEnabled = true, DataSourceId = WebDbStore.Int(p, "value"), DataSourceList = WebDbStore.Str(p, "value"),
                        hasAnalyticsJobs = WebDbStore.Select("job", "clientId", clientId).Count > 0, hasAnalyticsSchedules = WebDbStore.Select("datasourceSchedule", "datasourceId", WebDbStore.Str(p, "value")).Count > 0 });
            }
            return WebDbStore.ToXml(resp);
        }
    }
}
