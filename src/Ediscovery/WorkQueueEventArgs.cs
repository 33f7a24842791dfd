using System;
using CVWebServiceCore;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Carries a work-queue callback. The first constructor sets the request XML; the second sets
    /// the client group and the info to send. Each leaves the other's fields at their defaults.
    /// </summary>
    public class WorkQueueEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// WorkQueue Request XML
        /// </summary>
        public string WQReqXML { get; private set; }

        /// <summary>
        /// WorkQueue Token
        /// </summary>
        public WorkToken WorkToken { get; private set; }

        /// <summary>
        /// ClientId Information 
        /// </summary>
        public int ClientId { get; private set; }

        /// <summary>
        /// Set only by the constructor that takes a client group, otherwise 0.
        /// </summary>
        public int ClientGroupId { get; private set; }

        /// <summary>
        /// Information to sent to client over bits.
        /// </summary>
        public string SentInfo { get; private set; }

        /// <summary>
        /// Result for the execution of the callback. This will be the return value of the callback
        /// returns true for Success and false for Error
        /// </summary>
        public bool EventResult { get; set; } = true;
        #endregion

        /// <summary>
        /// ExecWorkQueueEventArg Constructor for Client
        /// </summary>
        /// <param name="workQueueReqXml"></param>
        /// <param name="workToken"></param>
        public WorkQueueEventArgs(string workQueueReqXml, WorkToken workToken, int clientId)
        {
            WQReqXML = workQueueReqXml;
            WorkToken = workToken;
            ClientId = clientId;
        }

        /// <summary>
        /// Leaves WQReqXML null.
        /// </summary>
        public WorkQueueEventArgs(int clientId,int clientgroupId, WorkToken workToken, String sentInfo)
        {
            ClientId = clientId;
            ClientGroupId = clientgroupId;
            WorkToken = workToken;
            SentInfo = sentInfo;
        }
    }
}
