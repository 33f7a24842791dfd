namespace com.pelvevel.biz.host
{
    /// <summary>The argument of DM2Session.UpdateSession.</summary>
    public class UpdateSessionRequest
    {
        public string key;
    }
}
