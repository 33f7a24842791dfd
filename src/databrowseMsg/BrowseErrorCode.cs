/*
 * Severity of a browse message: WARNING is 0, ERROR is 1.
 */
namespace databrowseMsg
{
    public enum BrowseErrorCode
    {
        WARNING = 0,
        ERROR = 1
    }
}
