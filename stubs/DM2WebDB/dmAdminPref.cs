// Stand-in for the management server's administrator preferences.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAdminPref : dbBase
    {
        public enum columns
        {
            isFilterCondition
        }

        public enum eFilterCondition
        {
            ViewIds,
            UserPrefsName,
            IsCustom,
            PREFERENCE_CATEGORY
        }

        public enum eDefaultFields
        {
            Name,
            ControlType,
            DataType,
            SystemDefaultValue,
            DefaultValueSystemList
        }

        public enum ePreferenceValue
        {
            ViewId,
            UserPrefName,
            UserPrefValue,
            CreatedUserId,
            ModifiedUserId,
            TimeModified,
            TimeCreated
        }

        // Administrator preferences are adminPref rows with the columns of ePreferenceValue; the filter of getAdminPref is set through the indexer.
        private static DataTable Prefs(IEnumerable<Dictionary<string, string>> rows)
        {
            return WebDbStore.EnumTable(typeof(ePreferenceValue), rows, ePreferenceValue.ViewId, typeof(string), ePreferenceValue.TimeCreated, typeof(string), ePreferenceValue.TimeModified, typeof(string));
        }

        public static string getCacheKey(string prefName)
        {
            return "ADMIN_PREF_" + prefName;
        }

        /// <summary>The GUID of the view of the site mode (view rows: siteMode, viewId, name).</summary>
        public static string getViewId(int siteMode)
        {
            return WebDbStore.Value("view", "viewId", "siteMode", siteMode);
        }

        public DataTable getViewNames(string filter)
        {
            DataTable t = WebDbStore.NewTable("viewId", typeof(string), "name", typeof(string));
            foreach (Dictionary<string, string> v in WebDbStore.Select("view").Where(v => string.IsNullOrWhiteSpace(filter) || (WebDbStore.Str(v, "name") ?? string.Empty).Contains(filter.Trim())))
                t.Rows.Add(WebDbStore.Str(v, "viewId"), WebDbStore.Str(v, "name"));
            return t;
        }

        public object GetPreference(string prefName)
        {
            return WebDbStore.Value("adminPref", ePreferenceValue.UserPrefValue.ToString(), ePreferenceValue.UserPrefName.ToString(), prefName);
        }

        /// <summary>The preferences of the views and names set as filter (all when none is set).</summary>
        public DataTable getAdminPref()
        {
            List<string> views = (this[eFilterCondition.ViewIds.ToString()] as string ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<string> names = (this[eFilterCondition.UserPrefsName.ToString()] as string ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            return Prefs(WebDbStore.Select("adminPref").Where(p => (views.Count == 0 || views.Contains(WebDbStore.Str(p, ePreferenceValue.ViewId.ToString())))
                && (names.Count == 0 || names.Contains(WebDbStore.Str(p, ePreferenceValue.UserPrefName.ToString())))));
        }

        public DataTable getDefaultAdminPref(string queryFilterIds, bool isCustom, string siteMode)
        {
            List<string> ids = (queryFilterIds ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            return WebDbStore.EnumTable(typeof(eDefaultFields), WebDbStore.Select("adminPrefDefault").Where(d => (ids.Count == 0 || ids.Contains(WebDbStore.Str(d, "Name")))
                && WebDbStore.Int(d, "isCustom") == (isCustom ? 1 : 0)), eDefaultFields.DataType, typeof(string), eDefaultFields.ControlType, typeof(string));
        }

        /// <summary>Applies the request XML: each adminPrefList entry (viewId, userPrefName, userPrefValue) is added or updated, or removed for a Delete operation; returns the rows touched.</summary>
        public DataTable adminPrefOperation(string inputXml)
        {
            System.Xml.Linq.XElement req = System.Xml.Linq.XElement.Parse(inputXml);
            string op = (string)req.Attribute("operationType") ?? (string)req.Element("operationType") ?? string.Empty;
            int userId = dmSecurity.getUserIdFromUserGuid((string)req.Descendants("userGuid").FirstOrDefault() ?? req.Descendants().Select(e => (string)e.Attribute("userGuid")).FirstOrDefault(g => g != null));
            List<Dictionary<string, string>> touched = new List<Dictionary<string, string>>();
            foreach (System.Xml.Linq.XElement p in req.Descendants("AdminPreferenceValue"))
            {
                Func<string, string> f = n => (string)p.Attribute(n) ?? (string)p.Element(n);
                object[] key = { ePreferenceValue.ViewId.ToString(), f("viewId"), ePreferenceValue.UserPrefName.ToString(), f("userPrefName") };
                if (op.IndexOf("Delete", StringComparison.OrdinalIgnoreCase) >= 0)
                    WebDbStore.Delete("adminPref", key);
                else
                {
                    if (WebDbStore.Find("adminPref", key) == null)
                        WebDbStore.Insert("adminPref", key.Concat(new object[] { ePreferenceValue.CreatedUserId.ToString(), userId, ePreferenceValue.TimeCreated.ToString(), DateTime.UtcNow.ToString("o") }).ToArray());
                    WebDbStore.Update("adminPref", key, ePreferenceValue.UserPrefValue.ToString(), f("userPrefValue"), ePreferenceValue.ModifiedUserId.ToString(), userId, ePreferenceValue.TimeModified.ToString(), DateTime.UtcNow.ToString("o"));
                    touched.Add(WebDbStore.Find("adminPref", key));
                }
            }
            return Prefs(touched);
        }
    }
}
