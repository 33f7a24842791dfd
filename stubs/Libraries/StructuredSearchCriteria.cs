// Stand-in for the structured-search library's criteria constants (StructuredSearchNS.CentralIndexSearchCriteria): the index's true value.
namespace StructuredSearchNS
{
    public static class CentralIndexSearchCriteria
    {
        public static string TRUE_STRING = com.pelvevel.biz.search.CentralIndexSearchCriteria.TRUE_STRING;
    }
}
