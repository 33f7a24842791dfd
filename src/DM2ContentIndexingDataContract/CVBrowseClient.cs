/*
 * Describes a browse client by id, name, host name and a list of Contents.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CVBrowseClient
    {
        public string clientHostName;
        public int clientId;
        public List<Contents> contentList;
        public string name;
    }
}
