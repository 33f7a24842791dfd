using DM2ContentIndexingMsg;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The results of all engines of a federated search merged into one response.
    /// </summary>
    public class IRResultAggregate
    {
        public CVSearchResp AggregateResponse;
    }
}
