/*
 * Returns subclient deletion results as a list of entity responses with errors.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class DeleteSubClientResponse
    {
        public List<GenericEntityResponse> response;
    }
}
