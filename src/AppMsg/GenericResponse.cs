/*
 * Returns a list of per-entity error responses.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class GenericResponse
    {
        public List<GenericEntityResponse> response;
    }
}
