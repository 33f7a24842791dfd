/*
 * The paging option text for statistics: the descending sort keyword "desc".
 */
namespace Pelvevel.InfoRetrieval
{
    public partial class Constants
    {
        public static class StatsPagingOption
        {
            public const string descending = "desc";
        }
    }
}
