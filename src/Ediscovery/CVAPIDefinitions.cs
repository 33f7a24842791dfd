/*
 * Service request definitions; getting instance properties is the only one.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum CVAPIDefinitions
    {
        EV_SERVICE_GET_INSTANCE_PROPERTIES
    }
}
