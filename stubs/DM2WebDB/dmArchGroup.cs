// Stand-in for the management server's archive groups (storage policies).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmArchGroup
    {
        public class CIDetail
        {
            public int subclientId;
            public string subclientName;
            public long contentIndexTime;
            public string instanceName;
            public int backupSetId;
            public string backupSetName;
        }

        /// <summary>The subclients of the list, of the given application types, that have a backup (backupTime set), with their last content-indexing time.</summary>
        public List<CIDetail> GetSubClientBackupInfo(List<int> subclientIds, List<int> appTypeIds)
        {
            return subclientIds.Distinct().Select(id => WebDbStore.Find("subclient", "id", id))
                .Where(s => s != null && WebDbStore.Int(s, "backupTime") > 0 && (appTypeIds == null || appTypeIds.Count == 0 || appTypeIds.Contains(WebDbStore.Int(s, "appTypeId"))))
                .Select(s => new CIDetail { subclientId = WebDbStore.Int(s, "id"), subclientName = WebDbStore.Str(s, "name"), contentIndexTime = WebDbStore.Int(s, "contentIndexTime"), backupSetId = WebDbStore.Int(s, "backupSetId") }).ToList();
        }
    }
}
