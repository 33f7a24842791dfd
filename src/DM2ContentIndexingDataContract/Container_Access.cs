/*
 * Lists container access levels, numbered from NO_ACCESS at zero to TAKE_OWNERSHIP at five.
 */
namespace DM2ContentIndexingDataContract
{
    public enum Container_Access
    {
        NO_ACCESS,
        VIEW,
        EDIT,
        DELETE,
        SHARE,
        TAKE_OWNERSHIP
    }
}
