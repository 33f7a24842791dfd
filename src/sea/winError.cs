/*
 * Four codes valued 0 to 3; ERROR_SUCCESS is 0, the enum's default.
 */
namespace com.pelvevel.biz.sea
{
    public enum winError
    {
        ERROR_SUCCESS,
        ERROR_INVALID_CLIENT,
        ERROR_CVSE_SEARCH_SERVER_NOT_FOUND,
        ERROR_EXCEPTION_OCCURED
    }
}
