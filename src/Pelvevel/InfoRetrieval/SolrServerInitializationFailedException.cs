using System;
using System.Collections.Generic;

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

        public List<string> GetFailedSolrHostnames()
        {
            return new List<string>();
        }
    }
}
