namespace DM2WebLib
{
    public static class Constants
    {
        /// <summary>The setting naming the app types an administrator may delete items of.</summary>
        public const string ADMIN_DELETE_ALLOWABLE_APPTYPES = "ADMIN_DELETE_ALLOWABLE_APPTYPES";
        public const string PREVIEW_NOT_AUTHORIZED = "You are not authorized to preview this item.";
        public const string PREVIEW_NOT_AVAILABLE = "Preview is not available for this item.";

        /// <summary>Archive property keys; a key is written as name.contextType.</summary>
        public enum ArchiveProperties
        {
            RefRevision
        }
    }
}
