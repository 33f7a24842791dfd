/*
 * Returns one GenericEntityResponse per user group in the update.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class UpdateUserGroupPropertiesResponse
    {
        public List<GenericEntityResponse> response;
    }
}
