using com.pelvevel.biz.legacy;

using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Search criteria used for system search cases.
    /// </summary>
    internal class SolrSystemSearchCriteria : SolrBaseSearchCriteria
    {
        protected override void BuildSearchCriteria()
        {
            // Facets are built first, then keyword criteria, then the common criteria shared with
            // the base class.
            BuildFacets();
            // Facets are not there for the Documents search. Only for the System search
            BuildKeywordCriteria();
            BuildCommonCriteria();
        }

        protected override void SetQueryLayerParameters()
        {
            base.SetQueryLayerParameters();
            // Marks the query as a system search so the query layer applies the system subclient
            // facet on top of the base parameters.
            QueryLayer.ExtendedSearchParameters[Pelvevel.InfoRetrieval.Constants.ExtendedParams.SYSTEM_SEARCH_PARAMETER.ToString() ]
                = new List<string> { " system subclient facet " }.ToList();
        }
    }
}
