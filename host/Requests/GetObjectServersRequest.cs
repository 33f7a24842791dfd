namespace com.pelvevel.biz.host
{
    /// <summary>The argument of ObjectServer.GetObjectServers besides the caller's GUID.</summary>
    public class GetObjectServersRequest
    {
        public int serviceType;
    }
}
