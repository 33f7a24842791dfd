/*
 * Reuses compliance search criteria unchanged; its constructor only calls the base constructor.
 */
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    internal class SolrBrowseSearchCriteria : SolrComplianceSearchCriteria
    {
        public SolrBrowseSearchCriteria()
           : base()
        {
        }
    }
}
