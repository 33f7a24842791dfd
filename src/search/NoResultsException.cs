using System;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Exception type for a search that returns no results.
    /// </summary>
    public class NoResultsException : Exception
    {
        //Default Constructor
        public NoResultsException() : base()
        {
        }

        //User-defined exception constructor
        public NoResultsException(string message) : base(message)
        {
        }

        //User-defined exception constructor with inner exception
        public NoResultsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
