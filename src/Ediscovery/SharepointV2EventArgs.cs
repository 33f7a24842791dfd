/*
 * Event data for SharePoint browse operations. Every property has a public setter and the
 * constructor sets nothing, so callers fill inputs such as the type, user id, backup set id,
 * search key and access-node request after construction. The response properties stay null until
 * assigned.
 */
using System;
using Microsoft.VisualBasic;

namespace com.pelvevel.biz.Ediscovery
{
    public class SharepointV2EventArgs: EventArgs
    {
        #region Public Properties

        public SharepointBrowseEventType Type
        {
            get;
            set;
        }

        public int UserId
        {
            get;
            set;
        }
        

        public int BackupSetId
        {
            get;
            set;
        }

        public string SearchKey
        {
            get;
            set;
        }

        public AppMsg.GetSPMemberServersRequest AccessNodesReq
        {
            get;
            set;
        }

        public IdaMsg.GetCloudAppAssociationsResp ContentResp
        {
            get;
            set;
        }

        public AppMsg.GetSPMemberServersResponse AccessNodesResp
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        public SharepointV2EventArgs() { }

        #endregion
    }
}
