namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Names of the values a statistics answer carries per field.
        /// </summary>
        public static class StatsResponseFields
        {
            public const string responseCount = "count";
            public const string responseSum = "sum";
        }
    }
}
