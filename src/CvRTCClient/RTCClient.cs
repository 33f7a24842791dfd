/*
 * RTCClient has a static logger and a Create factory for IRTCClient, but the getter and the
 * factory both throw NotImplementedException.
 */
using System;
using ManagedLogging;

namespace CvRTCClient
{
    public class RTCClient
    {
        public RTCClient()
        {
        }

        public static ManagedLogger logger
        {
            get { throw new NotImplementedException(); }
        }

        public static IRTCClient Create(string url, ManagedLogger log)
        {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
    }
}
