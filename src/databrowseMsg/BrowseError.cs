/*
 * Browse message with its code, warning or error, and its text.
 */
namespace databrowseMsg
{
    public class BrowseError
    {
        public BrowseErrorCode errorCode;
        public string errorMessage;
    }
}
