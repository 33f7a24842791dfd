/*
 * Selects jobs by a list of their integer job ids.
 */
using System.Collections.Generic;

namespace JobManagerMsg
{
    public class JobFilter
    {
        public List<int> jobId;
    }
}
