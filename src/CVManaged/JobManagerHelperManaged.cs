/*
 * validateJobToken throws NotImplementedException on every call, so outIsTokenValid and
 * errorString are never assigned.
 */
using System;

namespace CVManaged
{
    public class JobManagerHelperManaged
    {
        public int validateJobToken(Int64 jobId, string jobToken, ref bool outIsTokenValid, ref string errorString)
        {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
    }
}
