/*
 * Names the client and the subclient by their numeric ids.
 */
namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of EmailUtil.NotifySyncBlackList.</summary>
    public class NotifySyncBlackListRequest
    {
        public int clientID;
        public int subclientId;
    }
}
