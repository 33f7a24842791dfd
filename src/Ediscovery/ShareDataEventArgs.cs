using System;
using System.Linq;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Carries a share folder request. ShareFileResp stays null until the consumer sets it.
    /// </summary>
    public class ShareDataEventArgs : EventArgs
    {
        /// <summary>
        /// Request that should be used to share the file.
        /// The consumer of this event shoudl call commServe APIs to achieve this
        /// </summary>
        public AppMsg.CreateShareFolderReq ShareFileReq { get; private set; }

        /// <summary>
        /// This should have the response from the consumer of this event
        /// the information from this parameter is used in the event
        /// </summary>
        public AppMsg.SharedFoldersResp ShareFileResp { get; set; }

        public ShareDataEventArgs(AppMsg.CreateShareFolderReq request)
        {
            ShareFileReq = request;
        }
    }
}
