/*
 * Error message key whose only member is 1, so a default 0 names nothing.
 */
namespace ErrMsg
{
    public enum ErrorMessages
    {
        ErrNotAuthorized = 1
    }
}
