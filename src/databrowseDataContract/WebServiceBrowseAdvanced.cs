/*
 * Advanced browse option of the web service: whether to view all versions.
 */
namespace databrowseDataContract
{
    public class WebServiceBrowseAdvanced
    {
        public bool viewAllVersion;
    }
}
