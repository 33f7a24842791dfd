/*
 * Holds the name to match and a paging window of offset and page size.
 */
namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of NameSuggestion.GetSuggestion.</summary>
    public class GetSuggestionRequest
    {
        public string name;
        public int offset;
        public int pageSize;
    }
}
