using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Response holding a list of generic entity results.
    /// </summary>
    public class CreateUserResponse
    {
        public List<GenericEntityResponse> response;
    }
}
