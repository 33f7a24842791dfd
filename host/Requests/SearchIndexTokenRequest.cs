namespace com.pelvevel.biz.host
{
    /// <summary>The argument of SearchImpl.GetIndexOperationStatus: the token of an index operation.</summary>
    public class SearchIndexTokenRequest
    {
        public string token;
    }
}
