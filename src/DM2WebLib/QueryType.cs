namespace DM2WebLib
{
    /// <summary>The query language of a search.</summary>
    public enum QueryType
    {
        CV_LUCENE
    }
}
