/*
 * Error key whose single member is 1, so an unset value, 0, names no member.
 */
namespace ErrorsMsg
{
    public enum CvEDiscoveryException
    {
        E_INVALID_PARAMETER = 1
    }
}
