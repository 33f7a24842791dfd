/*
 * Browse request of the web service contract; it declares no fields.
 */
namespace databrowseDataContract
{
    public class BrowseRequest
    {
    }
}
