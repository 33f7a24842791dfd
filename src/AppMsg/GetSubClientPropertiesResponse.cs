/*
 * Returns subclient infos and errors as separate lists.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetSubClientPropertiesResponse
    {
        public List<SubClientInfo> subClientProperties;
        public List<GenericEntityResponse> errors;
    }
}
