namespace com.pelvevel.biz.search
{
    /// <summary>Names of the parsed-query requests: the request type the data-source search is sent as.</summary>
    public static class ParsedQueryHelper
    {
        public enum RequestType
        {
            select
        }
    }
}
