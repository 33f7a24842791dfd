/*
 * Returns instance properties and errors as separate lists.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GetInstancePropertiesResponse
    {
        public List<InstanceProperties> instanceProperties;
        public List<GenericEntityResponse> errors;
    }
}
