using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The query layer has no index server to talk to.
    /// </summary>
    public class SolrServerInitializationFailedException : Exception
    {
        public SolrServerInitializationFailedException(string message) : base(message)
        {
        }

        public SolrServerInitializationFailedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
