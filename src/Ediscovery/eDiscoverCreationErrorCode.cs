/*
 * Names the no-error creation result; as value 0 it is also the default.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum eDiscoverCreationErrorCode
    {
        E_EDISCOVERY_NO_ERROR = 0
    }
}
