/*
 * Owner kinds used by both containers and legal holds; GLOBAL is zero and the default.
 */
namespace DM2ContentIndexingDataContract
{
    public enum DM2OwnerType
    {
        GLOBAL,
        HANDLER,
        LEGAL_HOLD,
        USER_CONTAINER
    }
}
