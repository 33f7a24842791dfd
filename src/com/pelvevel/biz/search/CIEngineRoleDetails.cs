namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Engine role and index core a search request is served from.
    /// </summary>
    public class CIEngineRoleDetails
    {
        public string Role { get; set; }

        public AppMsg.IndexCoreType CoreType { get; set; }
    }
}
