/*
 * Returns audit parameter details for a container GUID, along with an Error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class AuditQueryResponse
    {
        public List<ParamDetails> paramDetailsList;
        public string containerGuid;
        public Error err;
    }
}
