namespace ApiMsg
{
    /// <summary>
    /// Holds one content-indexing policy taken from the IdaMsg types.
    /// </summary>
    public class PlanCIPolicyDetail
    {
        public IdaMsg.ContentIndexingPolicy ciPolicy;
    }
}
