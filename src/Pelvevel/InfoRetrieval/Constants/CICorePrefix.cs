namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Prefixes of index core names, followed by the id of what the core indexes.
        /// </summary>
        public static class CICorePrefix
        {
            public const string Edge = "EdgeIndex_";
            public const string FS = "FSIndex_";
            public const string JournalMbx = "JournalMbx";
            public const string UserMbx = "UserMbx_";
            public const string OneDrive = "OneDriveIndex_";
            public const string SharePoint = "SharePointIndex_";
        }
    }
}
