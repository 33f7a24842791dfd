namespace TMMsgMsg
{
    public class SetArchivingPropertiesResponse
    {
        public GenericResp errorResp;
    }
}
