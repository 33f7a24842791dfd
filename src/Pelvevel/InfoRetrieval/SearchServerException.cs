using System;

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
    }
}
