/*
 * Browse error of the web service contract, holding only its message.
 */
namespace databrowseDataContract
{
    public class BrowseError
    {
        public string errorMessage;
    }
}
