/*
 * Names four result-item properties, valued 0 to 3 by declaration order.
 */
namespace DM2ContentIndexingMsg
{
    public enum CustomGResultItemProperty
    {
        IsMappingFromIndex,
        IsReplicationStub,
        MediaIsPruned,
        OrigSubClientGUID
    }
}
