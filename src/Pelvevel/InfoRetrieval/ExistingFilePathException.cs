/*
 * Signals that a file path already exists, with or without an inner cause.
 */
using System;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The file path exists already.
    /// </summary>
    public class ExistingFilePathException : Exception
    {
        public ExistingFilePathException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying exception as InnerException.
        /// </summary>
        public ExistingFilePathException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
