/*
 * Three filter types, valued 0 to 2 in declaration order.
 */
namespace DM2ContentIndexingMsg
{
    public enum DiscoveryFilterTypes
    {
        AccessOnly,
        ForceUser,
        UserOrGroup
    }
}
