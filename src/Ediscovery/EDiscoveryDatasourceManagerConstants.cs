/*
 * Constants shared by the eDiscovery datasource code. They cover a default marker, a crawl-type
 * key, keys for cloud-app instance, backup set, plan and content-list values, a backslash and a
 * comma separator, an HTML-escaped quote, and the name of an index migration workflow with its
 * source and destination URL keys.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public class EDiscoveryDatasourceManagerConstants
    {
        public const string CV_DEFAULT = "CV_DEFAULT";
        public const string EDISCOVERY_CRAWL_TYPE = "EDiscoveryCrawlType";

        #region CLOUD APPS
        /// <summary>
        /// The literal holds a single backslash character; C# requires it to be escaped.
        /// </summary>
        public const string BACKSLASH = "\\";
        public const char COMMA = ',';
        public const string CLOUD_APP_INSTANCE_ID = "CAppInstanceId";
        public const string CLOUD_APP_INSTANCE_TYPE = "CAppInstanceType";
        public const string CLOUD_APP_BACKUP_SET_ID = "CAppBackupSetId";
        public const string CLOUD_APP_PLAN_ID = "CAppPlanId";
        public const string CLOUD_APP_CONTENT_LIST = "CAppContentList";
        public const string HTML_QUOTE = "&quot;";
        #endregion

        public const string IndexImportWorkflow = "Solr Index Migration";
        public const string sourceUrl = "sourceUrl";
        public const string destinationUrl = "destinationUrl";
    }
}
