using CVInfoRetrievalService.DataContract;

namespace com.pelvevel.biz.indexing.role
{
    // What a config attribute is built for: the collection's current configuration and the current role request.
    public class ContentStoreConfigReq
    {
        public ConfigInfo iConfig;

        public RoleSchemaReqInfo currentReqInfo;
    }
}
