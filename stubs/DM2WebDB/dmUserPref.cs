// Stand-in for the management server's user preferences table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmUserPref
    {
        public enum Columns
        {
            UserName,
            ViewName,
            Name,
            Value,
            Setting,
            modifiedTime,
            UserGUID,
            ipAddress
        }

        // User preferences are userPref rows with the columns of Columns (Setting is the view id, Name the preference, Value its value).
        private static DataTable Table(IEnumerable<Dictionary<string, string>> rows)
        {
            return WebDbStore.ToTable("userPref", rows, Enum.GetNames(typeof(Columns)));
        }

        /// <summary>The user's value; else the value of the first of the groups (GUIDs separated by ',') that has one; else, when asked, the default (no user).</summary>
        public string getUserPreference(string userGuid, string viewId, string prefName, string groups, bool considerDefault)
        {
            IEnumerable<string> owners = new[] { userGuid }.Concat((groups ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim()));
            if (considerDefault)
                owners = owners.Concat(new[] { string.Empty });
            return owners.Select(o => WebDbStore.Select("userPref", Columns.Name.ToString(), prefName).FirstOrDefault(p => (WebDbStore.Str(p, Columns.UserGUID.ToString()) ?? string.Empty) == o
                && (string.IsNullOrEmpty(viewId) || WebDbStore.Str(p, Columns.Setting.ToString()) == viewId))).Where(p => p != null).Select(p => WebDbStore.Str(p, Columns.Value.ToString())).FirstOrDefault();
        }

        public DataTable getUserPreferences(string userGuids, string viewId, string prefNames, string siteMode, int offSet, int size, string sortBy, string groups, ref long count, bool showDefault)
        {
            HashSet<string> users = new HashSet<string>((userGuids ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase);
            HashSet<string> names = new HashSet<string>((prefNames ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
            List<Dictionary<string, string>> rows = WebDbStore.Select("userPref").Where(p => (users.Count == 0 || users.Contains(WebDbStore.Str(p, Columns.UserGUID.ToString()) ?? string.Empty) || (showDefault && string.IsNullOrEmpty(WebDbStore.Str(p, Columns.UserGUID.ToString()))))
                && (names.Count == 0 || names.Contains(WebDbStore.Str(p, Columns.Name.ToString()))) && (string.IsNullOrEmpty(viewId) || WebDbStore.Str(p, Columns.Setting.ToString()) == viewId)).ToList();
            count = rows.Count;
            return Table(rows.Skip(offSet).Take(size > 0 ? size : int.MaxValue));
        }

        public DataTable getAllUsersSession(int offSet, int size, string sortBy, ref long count, string users)
        {
            HashSet<string> guids = new HashSet<string>((users ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase);
            List<Dictionary<string, string>> rows = WebDbStore.Select("session").Where(s => guids.Count == 0 || guids.Contains(WebDbStore.Str(s, "UserGuid"))).ToList();
            count = rows.Count;
            DataTable t = Table(Enumerable.Empty<Dictionary<string, string>>());
            foreach (Dictionary<string, string> s in rows.Skip(offSet).Take(size > 0 ? size : int.MaxValue))
                t.Rows.Add(Enum.GetNames(typeof(Columns)).Select(c => (object)(c == "UserGUID" ? WebDbStore.Str(s, "UserGuid") : c == "ipAddress" ? WebDbStore.Str(s, "IPAddress") : WebDbStore.Str(s, c))).ToArray());
            return t;
        }
    }
}
