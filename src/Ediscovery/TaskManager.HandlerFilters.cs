/*
 * Gathers the "fq" filter queries from a search handler's parameters, taken either from a
 * name-to-values dictionary or from raw query strings. Each method returns a new list, which is
 * empty on null input.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class TaskManager
    {
        private const string FilterQueryParam = "fq";

        /// <summary>The filter queries among a search handler's parameters.</summary>
        private static List<string> ConstructFilterQuery(Dictionary<string, List<string>> handlerParams)
        {
            List<string> filters = new List<string>();
            List<string> values;
            // Blank values are dropped; e.g. fq ["a:1", " "] gives ["a:1"].
            if (handlerParams != null && handlerParams.TryGetValue(FilterQueryParam, out values) && values != null)
                filters.AddRange(values.FindAll(v => !string.IsNullOrWhiteSpace(v)));
            return filters;
        }

        /// <summary>The filter queries among a search handler's raw parameters, each a query string.</summary>
        private static List<string> ConstructFilterRawQuery(List<string> rawParams)
        {
            List<string> filters = new List<string>();
            foreach (string raw in rawParams ?? new List<string>())
            {
                if (string.IsNullOrWhiteSpace(raw))
                    continue;
                // Each raw string is parsed as a URL query, so values come back decoded and a
                // repeated fq key gives several values; e.g. "fq=a%3A1&fq=b:2" yields "a:1" and
                // "b:2".
                NameValueCollection query = HttpUtility.ParseQueryString(raw);
                string[] values = query.GetValues(FilterQueryParam);
                if (values != null)
                    filters.AddRange(values);
            }
            return filters;
        }
    }
}
