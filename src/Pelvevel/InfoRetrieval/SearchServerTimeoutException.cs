using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The index server did not answer in time.
    /// </summary>
    public class SearchServerTimeoutException : SearchServerException
    {
        public SearchServerTimeoutException(string message) : base(message)
        {
        }

        public SearchServerTimeoutException(string message, Exception inner, string url) : base(message, inner, url)
        {
        }
    }
}
