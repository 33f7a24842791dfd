namespace com.pelvevel.biz.Ediscovery
{
    // A data source created for, or associated with, an e-discovery inventory.
    public class EdiscoveryDatasource
    {
        public int datasourceId;
        public string dsName;
        public string givenName;
        public CvEntitiesMsg.EntityType type;
        public string dsDataProviderType;
        public string primaryKey;
        public bool isContentIndexed;
        public string InfoMsg;
    }
}
