namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Names of the filter groups a search criterion belongs to.
        /// </summary>
        public static class FilterCriteriaGroup
        {
            public const string COMMON = "COMMON";
            public const string EMAIL = "EMAIL";
            public const string FILESYSTEM = "FILESYSTEM";
            public const string SECURITY = "SECURITY";
        }
    }
}
