namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Settings of one content indexing run, handed to the indexer by the caller.
    /// </summary>
    public class CIConfiguration
    {
    }
}
