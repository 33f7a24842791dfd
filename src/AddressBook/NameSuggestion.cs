/*
 * Fetches one page of name suggestions for a search string from dmSecurity and returns the text of
 * each row's first column, skipping empty values. Any exception is logged rather than thrown, so
 * the caller gets an empty list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM2WebDB;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.AddressBook
{
    public class NameSuggestion
    {
        public List<String> GetSuggestion(String name, Int32 offset, Int32 pageSize)
        {
            const String funcName = "NameSuggestion:GetSuggestion";
            List<String> lstSuggestions = new List<String>();

            try
            {
                var quickSearch = dmSecurity.instance().GetSuggestion(name, offset, pageSize);

                if (quickSearch != null && quickSearch.Rows != null && quickSearch.Rows.Count > 0)
                {
            		// Only column 0 is read. A DBNull cell's ToString gives an empty string, so it
            		// is dropped by the filter along with real empty strings.
            		lstSuggestions = quickSearch.Rows.Cast<System.Data.DataRow>().Select(row => new { row, val = (row[0] ?? string.Empty) }).Where(a => !string.IsNullOrEmpty(a.val.ToString())).Select(a => a.val.ToString()).ToList();
                }

                GlobalInitializer.getLogger().DebugLvl(funcName, 3, "Total count sent in reponse : [{0}]", lstSuggestions.Count());
                // This check keeps the joined list from being built when level-5 logging is off.
                if (GlobalInitializer.getLogger().GetLogLevel() >= 5)
                    GlobalInitializer.getLogger().DebugLvl(funcName, 5, " List : [{0}]", String.Join(" ; ", lstSuggestions.ToArray()));


            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException(funcName, ex);
            }

            return lstSuggestions;
        }
    }
}
