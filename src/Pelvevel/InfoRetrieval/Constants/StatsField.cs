namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        /// <summary>
        /// Index fields that statistics are asked on.
        /// </summary>
        public static class StatsField
        {
            public const string sizeField = "SIZEINKB";
            public const string ciStatus = "CISTATE";
        }
    }
}
