/*
 * Returns one GenericEntityResponse per user in the update.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class UpdateUserPropertiesResponse
    {
        public List<GenericEntityResponse> response;
    }
}
