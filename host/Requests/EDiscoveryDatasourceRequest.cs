namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the e-discovery data-source calls: the project or entity, the data source, and what to do or list.</summary>
    public class EDiscoveryDatasourceRequest
    {
        public int clientId;
        public int datasourceId;
        public int id;
        public int type;
        public global::com.pelvevel.biz.Ediscovery.StartCrawlOption operation;
        public int start;
        public int count;
        public string search;
        public int backupSetId;
        public int subclientId;
        public string sourceSubclientId;
    }
}
