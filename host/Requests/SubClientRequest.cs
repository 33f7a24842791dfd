namespace com.pelvevel.biz.host
{
    /// <summary>The argument of the DataSourceImpl lookups: a subclient id.</summary>
    public class SubClientRequest
    {
        public int subClientId;
    }
}
