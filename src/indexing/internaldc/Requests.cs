/*
 * Holds the internal form of a collection creation request, without data-contract attributes.
 * IndexingUtil.GetCollectionRequest builds it from a CollectionReq and fills in computed
 * collection and datasource property lists and optional reuse flags.
 */
namespace com.pelvevel.biz.indexing.internaldc
{
    using System.Collections.Generic;
    public class CollectionInternalReq
    {
        public int cloudId;

        public int indexServerClientId;

        public int datasourceId;

        public string collectionName;

        public string dataSourceName;

        public DM2ContentIndexingMsg.CloudSourceType sourceType;

        public DM2ContentIndexingMsg.CloudSubSourceType subSourceType;

        public List<global::com.pelvevel.biz.indexing.datacontract.NameValuePair> collectionProperty;

        public List<global::com.pelvevel.biz.indexing.datacontract.NameValuePair> datasourceProperty;

        public CollectionAdditionalFlags additionalFlags;
    }

    public class CollectionAdditionalFlags
    {
        public bool reuseIfCloudExists;
        public bool reuseDataSourceIfExists;
    }
}
