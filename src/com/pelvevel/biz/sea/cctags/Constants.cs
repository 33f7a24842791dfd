/*
 * String constants of property and field names; several are set from EdiscoveryHelper's constants,
 * so both classes spell those names alike.
 */
using com.pelvevel.biz.Ediscovery;

namespace com.pelvevel.biz.sea.cctags
{
    // Property and field names e-discovery reads from data sources and writes to inventory records.
    public static class Constants
    {
        /// <summary>
        /// C# const values are compiled into every caller, so after a change to an EdiscoveryHelper
        /// value, code using these constants must be rebuilt as well.
        /// </summary>
        public const string EDISCOVERY_PROPERTY = EdiscoveryHelper.PROPERTY_EDISCOVERYPROPERTY;
        public const string TAG_ACCESS_NODE_CLIENTID = EdiscoveryHelper.PROPERTY_ACCES_NODE_CLIENT_ID;
        public const string TAG_CRAWL_TYPE = "crawltype";
        public const string TAG_DOCUMENT_TYPE = "DocumentType";
        public const string DCQUERY_PARAM_CALLER_ID = "callerid";

        public const string contentId = EdiscoveryHelper.CONTENT_ID;
        public const string RECORD_TYPE = EdiscoveryHelper.FIELD_RECORD_TYPE;
        public const string PROPERTY_INSTANCETYPE = EdiscoveryHelper.FIELD_INSTANCETYPE;
        public const string PROPERTY_APPID = "appId";
        public const string PROPERTY_APP_TYPEIDS = EdiscoveryHelper.FIELD_R_APP_TYPE_IDS;
    }
}
