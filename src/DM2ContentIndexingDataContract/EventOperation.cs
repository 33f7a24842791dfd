/*
 * Describes an event on a container: its type, a parameter list, result set ids, a reuse request
 * id and the user GUID.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class EventOperation
    {
        public string containerGuid;
        public List<ParamNameValuePair> paramList;
        public List<string> resultSetIds;
        public string reuseRequestId;
        public EventType type;
        public string userGuid;
    }
}
