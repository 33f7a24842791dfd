using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The user name is not valid for a search.
    /// </summary>
    public class InvalidUserException : Exception
    {
        public InvalidUserException() : base("The user name is not valid for a search.")
        {
        }

        public InvalidUserException(string message) : base(message)
        {
        }
    }
}
