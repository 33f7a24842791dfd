/*
 * Carries an index server error. When it is built with the failing URL, it also records that URL's
 * host in a list that callers read back.
 */
using System;
using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The index server answered with an error.
    /// </summary>
    public class SearchServerException : Exception
    {
        public SearchServerException(string message) : base(message)
        {
        }

        public SearchServerException(string message, Exception inner) : base(message, inner)
        {
        }

        public SearchServerException(string message, Exception inner, string url) : base(message, inner)
        {
            // The list is initialised before any constructor body runs, so this add works.
            // Authority keeps a non-default port, e.g. host:8983.
            failedHosts.Add(new Uri(url).Authority);
        }

        private readonly List<string> failedHosts = new List<string>();

        public List<string> GetFailedSolrHostnames()
        {
            return failedHosts;
        }
    }
}
