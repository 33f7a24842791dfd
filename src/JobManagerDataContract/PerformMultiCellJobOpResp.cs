/*
 * The result of a multi-cell job operation: one overall error and a list of job errors.
 */
using System.Collections.Generic;

namespace JobManagerDataContract
{
    public class PerformMultiCellJobOpResp
    {
        public Error error;
        public List<JobError> errList;
    }
}
