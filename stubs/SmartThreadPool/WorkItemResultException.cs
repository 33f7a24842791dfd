// Stand-in for the SmartThreadPool library's error of a failed work item (Amib.Threading.WorkItemResultException): carries the work item's exception.
using System;

namespace Amib.Threading
{
    public class WorkItemResultException : Exception
    {
        public WorkItemResultException(Exception innerException)
            : base("The work item failed: " + innerException.Message, innerException)
        {
        }
    }
}
