/*
 * Static helpers for result and parameter lists. One pulls the non-empty result item IDs out of a
 * result set. The other two keep a list of name/value parameters free of repeated names, either by
 * filtering an existing list or by adding a name only when it is not yet present. No state is
 * kept, and callers must use the returned list, which may be the instance passed in or a new one.
 */
using System.Collections.Generic;
using System.Linq;

using DM2ContentIndexingDataContract;

namespace com.pelvevel.biz.DM2Audit
{
    /// <summary>
    /// Utility class having utility methods
    /// </summary>
    public class ItemUtils
    {
        /// <summary>
        /// Method to get all non empty resultsetids
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static List<string> GetResultSetIds(GResultItems items)
        {
            List<string> list = new List<string>();
            // A null container, a null item list and an empty list all fall through to the empty
            // list created above, so callers get an empty list rather than null.
            if (items != null && items.resultItem != null && items.resultItem.Count > 0)
            {
                //selecting non empty items
                list = (from item in items.resultItem
                        where !string.IsNullOrEmpty(item.ResultItemID)
                        select item.ResultItemID).ToList<string>();
            }

            return list;
        }

        /// <summary>
        /// Remove duplicate paramNameValue pair
        /// </summary>
        /// <param name="paramList"></param>
        public static List<ParamNameValuePair> RemoveDuplicates(List<ParamNameValuePair> paramList)
        {
            if (paramList != null && paramList.Count > 0)
            {
                // Null entries are removed from the caller's own list in place before grouping
                // reads paramName from each entry. Grouping keeps the first entry per name in
                // first-seen order, so names A, B, A give the first A followed by B.
                paramList.RemoveAll(item => item == null);
                List<ParamNameValuePair> filteredList = (from a in paramList
                                                         group a by a.paramName into grp
                                                         select grp.First()).ToList<ParamNameValuePair>();

                return filteredList;
            }
            // Null or empty input is returned unchanged, so passing null gives back null.
            return paramList;
        }

        public static List<ParamNameValuePair> AddParam(List<ParamNameValuePair> paramList, ParamName parmName, string paramValue)
        {
            if (paramList == null)
            {
                // A null list is replaced by a new one, so the caller's original reference stays
                // null.
                paramList = new List<ParamNameValuePair>();
            }

            // An existing entry with the same name wins: the new value is dropped rather than
            // overwriting the old one.
            if (!paramList.Exists((ParamNameValuePair item) => { return item.paramName == parmName; }))
            {
                ParamNameValuePair param = new ParamNameValuePair();
                param.paramName = parmName;
                param.paramValue = paramValue;
                paramList.Add(param); 
            }

            return paramList;
        }

    }
}
