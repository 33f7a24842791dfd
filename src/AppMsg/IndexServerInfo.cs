/*
 * Describes an index server: directory, client entity, storage policy entity and role names.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class IndexServerInfo
    {
        public string indexDirectory;
        public CvEntitiesMsg.ClientEntity indexServerClients;
        public CvEntitiesMsg.StoragePolicyEntity spInfo;
        public List<string> roleNames;
    }
}
