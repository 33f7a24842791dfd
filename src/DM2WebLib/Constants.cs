namespace DM2WebLib
{
    public static class Constants
    {
        /// <summary>The setting naming the app types an administrator may delete items of.</summary>
        public const string ADMIN_DELETE_ALLOWABLE_APPTYPES = "ADMIN_DELETE_ALLOWABLE_APPTYPES";
        public const string PREVIEW_NOT_AUTHORIZED = "You are not authorized to preview this item.";
        public const string PREVIEW_NOT_AVAILABLE = "Preview is not available for this item.";

        public static readonly string GDPR_INCLUDE_FILTERS = global::Constants.GDPR_INCLUDE_FILTERS;
        public static readonly string GDPR_MIN_DOC_SIZE = global::Constants.GDPR_MIN_DOC_SIZE;
        public static readonly string GDPR_MAX_DOC_SIZE = global::Constants.GDPR_MAX_DOC_SIZE;

        /// <summary>Custom archive properties, keyed as "Name.contextType".</summary>
        public enum ArchiveProperties { RefRevision }
    }
}
