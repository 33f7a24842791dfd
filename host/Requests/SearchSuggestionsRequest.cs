using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of SearchImpl.SearchSuggestions: the field, the prefix and the search request it narrows.</summary>
    public class SearchSuggestionsRequest
    {
        public string fieldName;
        public string prefix;
        public CVSearchReq request;
    }
}
