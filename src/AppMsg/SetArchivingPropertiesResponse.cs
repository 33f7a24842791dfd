/*
 * Returns the result of setting archiving properties as a GenericResp.
 */
namespace AppMsg
{
    public class SetArchivingPropertiesResponse
    {
        public GenericResp errorResp;
    }
}
