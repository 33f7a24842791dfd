namespace com.pelvevel.biz.indexing.role
{
    /// <summary>
    /// What a schema attribute table is built for: the data source and collection of the current role request.
    /// </summary>
    public class ContentStoreSchemaReq
    {
        public RoleSchemaReqInfo currentReqInfo;
    }
}
