/*
 * Declares one vendor value, NONE, set to 0.
 */
namespace CommonMsg
{
    public enum VSVendor
    {
        NONE = 0
    }
}
