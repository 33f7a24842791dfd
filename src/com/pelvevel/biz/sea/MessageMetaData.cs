/*
 * Integer constants in two separate series: message kinds numbered 1 to 10, and change flags
 * numbered 0 to 9 where 0 means no change.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.sea
{
    /// <summary>Kinds of queued data-source messages, and the change flag each one writes.</summary>
    public static class MessageMetaData
    {
        public const int QSR_MSG_CREATE_ENTITY = 1;
        public const int QSR_MSG_FULL_SYNC_MISSED_FILE = 2;
        public const int QSR_MSG_DELETE_ENTITY = 3;
        public const int QSR_MSG_RENAME_ENTITY = 4;
        public const int QSR_MSG_ACL_MODIFIED = 5;
        public const int QSR_MSG_AD_SID_RESOLVE = 6;
        public const int QSR_MSG_ACL_MERGER = 7;
        public const int QSR_MSG_OWNER_ACL_MODIFIED = 8;
        public const int QSR_MSG_AD_USER_FLAT_ACL_UPDATE = 9;
        public const int QSR_MSG_AZURE_USER_SID_RESOLVE = 10;

        /// <summary>
        /// A kind and the flag of the like name differ in value, e.g. QSR_MSG_DELETE_ENTITY is 3
        /// but DELETE is 2, so a value of one series cannot stand in for the other.
        /// </summary>
        public const int NON_CHANGES = 0;
        public const int ADD = 1;
        public const int DELETE = 2;
        public const int RENAME = 3;
        public const int ACL_MODIFY = 4;
        public const int ADSID_RESOLVE = 5;
        public const int ACL_MERGER = 6;
        public const int OWNER_ACL_MODIFY = 7;
        public const int AD_USER_FLAT_ACL_UPDATE = 8;
        public const int AZURE_USER_SID_RESOLVE = 9;
    }
}
