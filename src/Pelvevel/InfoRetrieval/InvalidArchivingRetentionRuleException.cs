using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The archiving retention rule cannot be turned into a query.
    /// </summary>
    public class InvalidArchivingRetentionRuleException : Exception
    {
        public InvalidArchivingRetentionRuleException() : base("The archiving retention rule cannot be turned into a query.")
        {
        }

        public InvalidArchivingRetentionRuleException(string message) : base(message)
        {
        }
    }
}
