/*
 * Returns a list of entity responses, each with its own error code and text.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class DeleteClientResponse
    {
        public List<GenericEntityResponse> response;
    }
}
