/*
 * Has one event type, ADD_TO_REVIEW_SET, valued zero, so an unset type reads as it.
 */
namespace DM2ContentIndexingDataContract
{
    public enum EventType
    {
        ADD_TO_REVIEW_SET
    }
}
