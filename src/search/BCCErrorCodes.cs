/*
 * Declares one error code, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum BCCErrorCodes
    {
        ERROR_CODE_LN_SEARCH_QUERY_BUILDER_UNABLE_TO_BUILD_CRITERIA
    }
}
