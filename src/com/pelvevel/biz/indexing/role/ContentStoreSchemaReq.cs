namespace com.pelvevel.biz.indexing.role
{
    // What a schema attribute table is built for: the data source and collection of the current role request.
    public class ContentStoreSchemaReq
    {
        public RoleSchemaReqInfo currentReqInfo;
    }
}
