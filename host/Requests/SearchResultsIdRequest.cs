namespace com.pelvevel.biz.host
{
    /// <summary>The argument of the streamed-results calls: the stream's id from a search response.</summary>
    public class SearchResultsIdRequest
    {
        public string id;
    }
}
