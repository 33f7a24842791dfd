/*
 * Holds a search request's parts: advanced group, facet requests, servers, SiteMode, users,
 * session and query ids, processing info and refinements. Its helpers edit the filters and query
 * parameters in place; filter lookup and adding go through CustomExtensionCommon,
 * AppendFilterValues builds on GetFieldValue and AddFieldToFileFilter, and GetQueryParam reads
 * searchProcessingInfo.queryParams itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebLib.CustomGen;

namespace DM2ContentIndexingMsg
{
    public class CVSearchReq
    {
        public CvAdvancedSearchGroup advSearchGrp;
        public string clientType;
        public UserInfo dominoUserInformation;
        public global::databrowseMsg.FacetRequests facetRequests;
        public bool includeDefaultFacets;
        public bool includeDefaultFacetsFieldSpecified;
        public List<CIServer> listOfCIServer;
        public bool listOfCIServerFieldSpecified;
        public SiteMode mode;
        public string queryId;
        public SearchProcessingInfo searchProcessingInfo;
        public CVSearchRefinementReq searchRefinementOptions;
        public string searchRequestID;
        public string sessionId;
        public UserInfo userInformation;

        public FieldValue GetFieldValue(string field)
        {
            return CustomExtensionCommon.GetFieldValue(this, field);
        }

        public List<string> GetFilterValues(string field)
        {
            return CustomExtensionCommon.GetFilterValues(this, field);
        }

        public bool IsFilterPresent(string field)
        {
            // True exactly when GetFieldValue returns non-null; whether that filter holds any
            // values is not checked.
            return GetFieldValue(field) != null;
        }

        public void AddFieldToFileFilter(string field, List<string> values, IRBooleanOperator intraFieldOp)
        {
            CustomExtensionCommon.AddFieldToFileFilter(this, field, values, intraFieldOp);
        }

        // Adds the values the field's filter lacks; a field without a filter gets one matching any of them.
        public void AppendFilterValues(string field, List<string> values)
        {
            FieldValue filter = GetFieldValue(field);
            if (filter == null)
            {
                // Copies values, so later changes to the caller's list do not reach the filter;
                // values must be non-null here and below.
                AddFieldToFileFilter(field, new List<string>(values), IRBooleanOperator.OR);
                return;
            }
            // Fills in missing containers, so an existing filter with no values can take the
            // appended ones.
            if (filter.fieldValues == null)
            {
                filter.fieldValues = new Value();
            }
            if (filter.fieldValues.values == null)
            {
                filter.fieldValues.values = new List<string>();
            }
            // Matching is case-sensitive against the list as it was before this call, since ToList
            // runs before AddRange: existing [a] plus [a, b, b] gives [a, b, b].
            filter.fieldValues.values.AddRange(values.Where(v => !filter.fieldValues.values.Contains(v)).ToList());
        }

        public void AddQueryParam(string name, string value)
        {
            CustomExtensionCommon.AddQueryParam(this, name, value);
        }

        public string GetQueryParam(string name)
        {
            // Null when searchProcessingInfo or queryParams is null or nothing matches; null
            // entries are skipped, names compare ordinally ignoring case, and the first match
            // wins: with Rows=50, GetQueryParam("rows") returns "50".
            SearchParameters param = searchProcessingInfo == null || searchProcessingInfo.queryParams == null ? null
                : searchProcessingInfo.queryParams.FirstOrDefault(p => p != null && string.Equals(p.param, name, StringComparison.OrdinalIgnoreCase));
            return param == null ? null : param.value;
        }
    }
}
