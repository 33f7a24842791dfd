using System.Collections.Generic;
using com.pelvevel.biz.indexing.datacontract;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the collection calls: the cloud, the collection and its parameters, or a collection request of a data-source type.</summary>
    public class DataSourcesEngineCollectionRequest
    {
        public int cloudId;
        public string collectionName;
        public List<NameValuePair> cloudParams;
        public CreateCollectionReq collection;
        public SEDSType dsType;
    }
}
