// Stand-in for the management server's data-source collection info.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmDataSourceCollectionInfo
    {
        private static DM2ContentIndexingMsg.DataSourceCollectionInfo Info(Dictionary<string, string> ds)
        {
            return new DM2ContentIndexingMsg.DataSourceCollectionInfo
            {
                DataSourceId = WebDbStore.Int(ds, "ci_id"), CloudId = WebDbStore.Int(ds, "cloud_id"), CollectionName = WebDbStore.Str(ds, "actual_core_name") ?? WebDbStore.Str(ds, "core_name"),
                MultiNodeDataSourceId = WebDbStore.Int(ds, "multinode_ds_id"), SchemaVersion = WebDbStore.Int(ds, "schemaVersion")
            };
        }

        /// <summary>The cloud's datasources whose collection is of the source types (by the datasource's collection row).</summary>
        public static List<DM2ContentIndexingMsg.DataSourceCollectionInfo> GetDataSourcesCollectionInfo(int cloudId, DM2ContentIndexingMsg.CloudSourceType sourceType, DM2ContentIndexingMsg.CloudSubSourceType subSourceType)
        {
            HashSet<int> ids = new HashSet<int>(new dmCloud().GetCollectionInfoByProperties(cloudId, sourceType.ToString(), subSourceType.ToString()).Select(c => c.DataSourceId));
            return WebDbStore.Select("datasource", "cloud_id", cloudId).Where(ds => ids.Contains(WebDbStore.Int(ds, "ci_id"))).Select(Info).ToList();
        }

        public static List<DM2ContentIndexingMsg.DataSourceCollectionInfo> GetDataSourcesCollectionInfo(IEnumerable<int> datasourceIds)
        {
            return (datasourceIds ?? Enumerable.Empty<int>()).Distinct().Select(id => WebDbStore.Find("datasource", "ci_id", id)).Where(ds => ds != null).Select(Info).ToList();
        }
    }
}
