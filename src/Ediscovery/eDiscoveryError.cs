/*
 * Error kind with one implicit member, generic, at 0, so it is also the default.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum eDiscoveryError
    {
        generic
    }
}
