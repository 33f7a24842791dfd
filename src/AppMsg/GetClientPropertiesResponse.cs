/*
 * Returns client properties plus per-entity errors as separate lists.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetClientPropertiesResponse
    {
        public List<GenericEntityResponse> errors;
        public List<ClientProperties> clientProperties;
    }
}
