using com.pelvevel.biz.sea;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the offline crawler package: the crawler kind, the data source and the web console the crawler pushes to.</summary>
    public class DataSourcesEngineDownloadRequest
    {
        public DCubeDownloadCrawlerType type;
        public int datasourceId;
        public string webconsoleUrl;
    }
}
