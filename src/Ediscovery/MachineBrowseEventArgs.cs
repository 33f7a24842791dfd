/*
 * Event data for a machine browse: the request is fixed by the constructor, and the response
 * starts null for the handler to set.
 */
using System;
using Microsoft.VisualBasic;

namespace com.pelvevel.biz.Ediscovery
{
    public class MachineBrowseEventArgs: EventArgs
    {
        #region Properties
        public AppMsg.MachineBrowseReq BrowseRequest { get; private set; }

        public AppMsg.MachineBrowseResp BrowseResponse { get; set; }
        #endregion

        public MachineBrowseEventArgs(AppMsg.MachineBrowseReq browseRequest)
        {
            BrowseRequest = browseRequest;
        }
    }
}
