/*
 * Defines an internal audit contract for edge operations, together with the field-name and
 * bit-flag constants it uses. Write records either one operation, with its request and response
 * passed as plain objects, or a whole list of activities. A single share activity can also be
 * audited. GetActivity pages through recorded activity for a file and version using page size and
 * offset, with sort and filter strings and a user entity. EdgeAuditTemplateFields holds camel-case
 * field names, and EdgeAuditNotificationFlags holds single-bit values meant to be combined.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.EdgeAudit
{
    internal interface IEdgeAudit
    {
        void Write(global::com.pelvevel.biz.search.EdgeOperationType opType, object edgeOperationRequest, object edgeOperationResponse);
        void Write(System.Collections.Generic.List<ApiMsg.EdgeActivity> activityList);
        void AuditShareActivity(ApiMsg.EdgeActivity activity);
        /// <summary>
        /// The trailing parameters are optional, so a caller that omits them passes shareId 0,
        /// clientId 0 and showAll false.
        /// </summary>
        ApiMsg.GetEdgeActivityResponse GetActivity(
            string fileId,
            string versionGuid,
            int pageSize,
            int offset,
            string sort,
            string filter,
            int appId,
            CvEntitiesMsg.UserEntity user,
            int shareId = 0,
            int clientId = 0,
            bool showAll = false
        );
    }

    public static class EdgeAuditTemplateFields
    {
        public const string TYPE = "type";
        public const string APPID = "appId";
        public const string CLIENTID = "clientId";
        public const string COMMCELLID = "commcellId";
        public const string HOSTNAME = "hostName";
        public const string CONSOLETYPE = "consoleType";
        public const string CREATEDTIME = "createdTime";
        public const string ISFOLDER = "isFolder";
        public const string ITEMGUID = "itemGuid";
        public const string VERSIONGUID = "versionGuid";
        public const string ITEMPATH = "itemPath";
        public const string PARENTGUID = "parentGuid";
        public const string USERGUID = "userGuid";
        public const string USERID = "userId";
        public const string USERNAME = "userName";
        public const string USERDISPLAYNAME = "userDisplayName";
        public const string FILENAME = "fileName";
        public const string SIZEINBYTES = "sizeInBytes";
        public const string PARENTNAME = "parentName";
        public const string OLDFILENAME = "oldFileName";
        public const string OLDPARENTGUID = "oldParentGuid";
        public const string OLDPARENTNAME = "oldParentName";
        public const string SHAREID = "shareId";
        public const string SHARENAME = "shareName";
        public const string SHAREOWNERID = "shareOwnerId";
        public const string SHAREDUSERINFO = "sharedUserInfo";
        public const string SHAREEXPIRY = "shareExpiry";
        public const string CANRESHARE = "canReshare";
        public const string SHARETYPE = "shareType";
        public const string DEVICEID = "deviceId";
        public const string ACTIVITYTIME = "activityTime";
        public const string ASSOCIATEDSHARES = "associatedShares";
        public const string SHAREIDNAME = "shareIdName";
        public const string ISSHARE = "isShare";
    }

    /// <summary>
    /// Each nonzero flag is its own bit, so flags combine with OR; for example, AuditEnabled |
    /// NotificationEnabled is 0x3. A check such as (value &amp; MQPackageInstalled) != 0 tests one
    /// bit. FeatureDisabled is 0, so it can only be tested by equality, not by masking.
    /// </summary>
    public struct EdgeAuditNotificationFlags
    {
        public const int FeatureDisabled = 0x0;
        public const int AuditEnabled = 0x1;
        public const int NotificationEnabled = 0x2;
        public const int MongoDBPackageInstalled = 0x4;
        public const int MQPackageInstalled = 0x8;
    }
}
