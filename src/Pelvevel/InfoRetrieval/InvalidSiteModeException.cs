using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The site mode is not one a search can run in.
    /// </summary>
    public class InvalidSiteModeException : Exception
    {
        public InvalidSiteModeException() : base("The site mode is not one a search can run in.")
        {
        }

        public InvalidSiteModeException(string message) : base(message)
        {
        }
    }
}
