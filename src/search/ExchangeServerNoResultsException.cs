/*
 * A subclass of NoResultsException with no members of its own, so this case can be caught
 * separately; each of its three constructors only forwards the message and inner exception to the
 * base.
 */
using System;
using DM2WebLib.Exceptions;

namespace com.pelvevel.biz.search
{
    public class ExchangeServerNoResultsException : NoResultsException
    {
        public ExchangeServerNoResultsException()
        {
        }

        public ExchangeServerNoResultsException(string message)
            : base(message)
        {

        }

        public ExchangeServerNoResultsException(string message, Exception innerEx)
            : base(message, innerEx)
        {
        }
    }
}
