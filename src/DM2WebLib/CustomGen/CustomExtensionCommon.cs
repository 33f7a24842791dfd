/*
 * Reads and edits the filter groups and query parameters of a search request, and merges index
 * operation responses gathered per subclient. Readers walk the file filter groups through
 * FileFilterFields, skipping null groups, filters and entries, and treat a null request or missing
 * lists as empty. Writers create missing containers on demand but need a non-null request. Field
 * and parameter names match case-insensitively throughout. The compliance search mode comes from a
 * query parameter, and so does the new compliance search switch, which falls back to
 * configuration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;
using Pelvevel.InfoRetrieval;
using IRBooleanOperator = DM2ContentIndexingMsg.IRBooleanOperator;

namespace DM2WebLib.CustomGen
{
    /// <summary>
    /// Helpers over search requests: the field filters of their file filter groups, their query
    /// parameters and the compliance search mode they ask for.
    /// </summary>
    public static class CustomExtensionCommon
    {
        /// <summary>
        /// Query parameter names read by GetComplianceSearchMode and EnableNewComplianceSearch,
        /// matched case-insensitively like every parameter name here.
        /// </summary>
        public const string ComplianceSearchModeParam = "COMPLIANCE_SEARCH_MODE";
        public const string NewComplianceSearchParam = "ENABLE_NEW_COMPLIANCE_SEARCH";

        /// <summary>
        /// Flattens the filters of all file filter groups in group order; a null request, advanced
        /// group or file filter list yields an empty sequence instead of an exception.
        /// </summary>
        private static IEnumerable<FieldValue> FileFilterFields(CVSearchReq req)
        {
            if (req == null || req.advSearchGrp == null || req.advSearchGrp.fileFilter == null)
                return Enumerable.Empty<FieldValue>();
            return req.advSearchGrp.fileFilter.Where(g => g != null && g.filter != null && g.filter.filters != null)
                .SelectMany(g => g.filter.filters).Where(f => f != null);
        }

        // The field's filter among the file filters, else the common ones.
        public static FieldValue GetFieldValue(CVSearchReq req, string field)
        {
            // Common filters come after the file filters in the concatenation, so a field present
            // in both resolves to its file filter; with no match anywhere the result is null.
            IEnumerable<FieldValue> common = (req?.advSearchGrp?.commonFilter ?? new List<CVSearchGroup>()).Where(g => g?.filter?.filters != null).SelectMany(g => g.filter.filters).Where(f => f != null);
            return FileFilterFields(req).Concat(common).FirstOrDefault(f => string.Equals(f.field, field, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Every value the file filters give the field.</summary>
        public static List<string> GetFilterValues(CVSearchReq req, string field)
        {
            // Values of every matching filter are joined in group order with duplicates kept; no
            // match gives an empty list, not null.
            return FileFilterFields(req).Where(f => string.Equals(f.field, field, StringComparison.OrdinalIgnoreCase)
                && f.fieldValues != null && f.fieldValues.values != null).SelectMany(f => f.fieldValues.values).ToList();
        }

        /// <summary>Drops the field from the file filters, and the groups left without a filter.</summary>
        public static void RemoveFilterValues(CVSearchReq req, string field)
        {
            if (req == null || req.advSearchGrp == null || req.advSearchGrp.fileFilter == null)
                return;
            // Matching filters are stripped from each group first; only afterwards can the next
            // step see which groups this emptied.
            foreach (CVSearchGroup group in req.advSearchGrp.fileFilter.Where(g => g != null && g.filter != null && g.filter.filters != null))
                group.filter.filters.RemoveAll(f => f != null && string.Equals(f.field, field, StringComparison.OrdinalIgnoreCase));
            // This also drops groups that were already null or had no filter list before the call,
            // not just those the previous step emptied.
            req.advSearchGrp.fileFilter.RemoveAll(g => g == null || g.filter == null || g.filter.filters == null || g.filter.filters.Count == 0);
        }

        public static void AddFieldToFileFilter(CVSearchReq req, string field, List<string> values, IRBooleanOperator intraFieldOp)
        {
            AddFieldValueToFileFilter(req, new FieldValue { field = field, intraFieldOp = intraFieldOp, fieldValues = new Value { values = values } });
        }

        /// <summary>Adds the field filter as a file filter group of its own.</summary>
        public static void AddFieldValueToFileFilter(CVSearchReq req, FieldValue fieldValue)
        {
            if (req.advSearchGrp == null)
                req.advSearchGrp = new CvAdvancedSearchGroup();
            if (req.advSearchGrp.fileFilter == null)
                req.advSearchGrp.fileFilter = new List<CVSearchGroup>();
            // Each call adds a new group and leaves existing ones untouched, so adding the same
            // field twice gives two groups.
            req.advSearchGrp.fileFilter.Add(new CVSearchGroup { filter = new CVSearchFilter { filters = new List<FieldValue> { fieldValue } } });
        }

        /// <summary>Sets the query parameter, replacing an earlier value of the same name.</summary>
        public static void AddQueryParam(CVSearchReq req, string name, string value)
        {
            if (req.searchProcessingInfo == null)
                req.searchProcessingInfo = new SearchProcessingInfo();
            if (req.searchProcessingInfo.queryParams == null)
                req.searchProcessingInfo.queryParams = new List<SearchParameters>();
            // Removing every entry of the name before appending keeps one entry per name, placed
            // at the end of the list.
            req.searchProcessingInfo.queryParams.RemoveAll(p => p != null && string.Equals(p.param, name, StringComparison.OrdinalIgnoreCase));
            req.searchProcessingInfo.queryParams.Add(new SearchParameters { param = name, value = value });
        }

        private static string GetQueryParam(CVSearchReq req, string name)
        {
            return req == null || req.searchProcessingInfo == null ? null : GetParamValue(req.searchProcessingInfo.queryParams, name);
        }

        private static string GetParamValue(List<SearchParameters> queryParams, string name)
        {
            // The first matching entry wins; a null list or no match gives null.
            SearchParameters param = queryParams == null ? null
                : queryParams.FirstOrDefault(p => p != null && string.Equals(p.param, name, StringComparison.OrdinalIgnoreCase));
            return param == null ? null : param.value;
        }

        public static bool IsParamPresent(this List<SearchParameters> queryParams, string name)
        {
            // A parameter whose value is null counts as absent.
            return GetParamValue(queryParams, name) != null;
        }

        public static bool GetParamBoolValue(this List<SearchParameters> queryParams, string name)
        {
            bool value;
            // True only for text bool.TryParse reads as true, such as "true" or "TRUE"; a missing
            // parameter or text like "1" or "yes" gives false.
            return bool.TryParse(GetParamValue(queryParams, name), out value) && value;
        }

        /// <summary>Whether a collection (core) is named on any of the servers.</summary>
        public static bool HasCollectionName(this List<CIServer> servers)
        {
            // The server list itself must not be null; null servers and null or empty collection
            // names are skipped.
            return servers.Any(s => s != null && s.collections != null && s.collections.Any(c => !string.IsNullOrEmpty(c)));
        }

        public static bool IsV2Schema(this List<CIServer> servers)
        {
            // All is true for an empty list, so having no servers counts as version 2; each entry
            // must be non-null here.
            return servers.All(server => server.schemaVersion == 2);
        }

        /// <summary>Adds the property; an existing one of the name keeps its value unless overwrite.</summary>
        public static void addProp(this List<NameValueMap> properties, string name, string value, bool overwrite)
        {
            // Only the first entry of the name is updated; with overwrite false an existing value
            // is kept as it is.
            NameValueMap existing = properties.FirstOrDefault(p => p != null && string.Equals(p.name, name, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
                properties.Add(new NameValueMap { name = name, value = value });
            else if (overwrite)
                existing.value = value;
        }

        /// <summary>Adds the items unless there are none (null).</summary>
        public static void AddSafeRange<T>(this List<T> list, IEnumerable<T> items)
        {
            if (items != null)
                list.AddRange(items);
        }

        /// <summary>The mode the request names in its COMPLIANCE_SEARCH_MODE parameter (a number or a name), else Source.</summary>
        public static ComplianceSearchMode GetComplianceSearchMode(this CVSearchReq req)
        {
            ComplianceSearchMode mode;
            // Enum.TryParse with ignoreCase accepts a name in any case, a number (even one no
            // member defines) or comma-separated names combined bitwise; a missing or unparsable
            // value gives Source.
            return Enum.TryParse(GetQueryParam(req, ComplianceSearchModeParam), true, out mode) ? mode : ComplianceSearchMode.Source;
        }

        public static bool EnableNewComplianceSearch(this CVSearchReq req)
        {
            bool enabled;
            // A request value that parses as a bool wins either way, so "false" in the request
            // turns the feature off even where the EnableNewComplianceSearch setting is on; that
            // setting is read with a default of false.
            return bool.TryParse(GetQueryParam(req, NewComplianceSearchParam), out enabled) ? enabled
                : dmConf.GetGenericBoolVal("EnableNewComplianceSearch", false);
        }

        public static bool IsSet(this ComplianceSearchMode mode, ComplianceSearchMode flag)
        {
            // True when every bit of flag is set in mode: with mode 3 and flag 2, 3 & 2 = 2, so
            // true; with mode 2 and flag 1 the result is 0, so false; a flag of 0 always counts as
            // set.
            return ((int)mode & (int)flag) == (int)flag;
        }

        /// <summary>One response of the responses per subclient: all their job ids and errors.</summary>
        public static CVIndexOperationResp CombineResponse(this ConcurrentDictionary<string, CVIndexOperationResp> responses)
        {
            // Starts from zeros and empty lists, so an empty dictionary yields an empty response
            // instead of null.
            CVIndexOperationResp combined = new CVIndexOperationResp { jobIds = new List<long>(), errList = new List<Error>(), processingInfo = new GProcessingInfo() };
            foreach (CVIndexOperationResp response in responses.Values.Where(r => r != null))
            {
                // A response without processing info adds 0 to both totals.
                combined.processingInfo.totalHits += response.processingInfo?.totalHits ?? 0;
                combined.processingInfo.updatedRows += response.processingInfo?.updatedRows ?? 0;
                // Job ids and errors are appended in the dictionary's enumeration order, which
                // ConcurrentDictionary does not define.
                if (response.jobIds != null)
                    combined.jobIds.AddRange(response.jobIds);
                if (response.errList != null)
                    combined.errList.AddRange(response.errList);
            }
            return combined;
        }

        public static void Log(this Exception e, string source)
        {
            LogUtil.getLogger().logException(source, e);
        }
    }
}
