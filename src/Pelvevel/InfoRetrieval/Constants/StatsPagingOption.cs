namespace Pelvevel.InfoRetrieval.Constants
{
    public static class StatsPagingOption
    {
        public const string descending = "desc";
    }
}
