namespace com.pelvevel.biz.search
{
    // Engine role and index core a search request is served from.
    public class CIEngineRoleDetails
    {
        public string Role { get; set; }

        public AppMsg.IndexCoreType CoreType { get; set; }
    }
}
