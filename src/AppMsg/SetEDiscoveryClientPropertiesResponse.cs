/*
 * Returns one entity response with error code and text.
 */
namespace AppMsg
{
    public class SetEDiscoveryClientPropertiesResponse
    {
        public GenericEntityResponse response;
    }
}
