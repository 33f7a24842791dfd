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
    }
}
