/*
 * Two Solr request handler names, written without a leading slash.
 */
using System;

namespace com.pelvevel.biz.sea
{
    public class SolrHandler
    {
        public const String CVSHARDSQUERY_HANDLER = "cvshardsquery";
        public const String UPDATE_HANDLER = "update";
    }
}
