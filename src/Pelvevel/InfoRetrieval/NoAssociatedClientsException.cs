using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// No client is associated with the request.
    /// </summary>
    public class NoAssociatedClientsException : Exception
    {
        public NoAssociatedClientsException(string message) : base(message)
        {
        }

        public NoAssociatedClientsException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
