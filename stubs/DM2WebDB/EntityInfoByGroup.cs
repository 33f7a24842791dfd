// Stand-in for the management server's schema entities of a datasource, by entity type and name.
using System.Collections.Generic;

namespace DM2WebDB
{
    public class EntityInfoByGroup
    {
        public Dictionary<CVInfoRetrievalService.DataContract.SchEntityType, Dictionary<string, CVInfoRetrievalService.DataContract.HashAdditionalInfo>> entityToNamedHashMap =
            new Dictionary<CVInfoRetrievalService.DataContract.SchEntityType, Dictionary<string, CVInfoRetrievalService.DataContract.HashAdditionalInfo>>();
    }
}
