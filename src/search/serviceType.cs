/*
 * A single service kind, APPLE_MOBILE_DEVICE, whose implicit value is 0.
 */
namespace com.pelvevel.biz.search
{
    public enum serviceType
    {
        APPLE_MOBILE_DEVICE
    }
}
