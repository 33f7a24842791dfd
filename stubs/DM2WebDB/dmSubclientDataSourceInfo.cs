// Stand-in for the management server's subclient data-source info.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSubclientDataSourceInfo
    {
        // A subclient's datasource is the datasource whose property subclientid names it.
        private static SubclientDataSourceInfo Info(int subclientId, List<int> mailboxProps)
        {
            Dictionary<string, string> sc = WebDbStore.Find("subclient", "id", subclientId);
            int cloudId = WebDbStore.Int(sc, "cloudId");
            return new SubclientDataSourceInfo
            {
                SubclientId = subclientId, CloudId = cloudId,
                DataSourceId = WebDbStore.IntValue("datasourceProp", "datasourceId", "name", "subclientid", "value", subclientId),
                CloudType = (AppMsg.CloudServerType)WebDbStore.IntValue("cloud", "serverType", "cloudId", cloudId),
                Property = WebDbStore.Str(sc, "mailboxType")
            };
        }

        public static List<SubclientDataSourceInfo> GetSubclientsInfo(List<int> subclientIds, int cloudId, List<int> mailboxProps = null)
        {
            return subclientIds.Distinct().Select(id => Info(id, mailboxProps)).Where(i => cloudId == 0 || i.CloudId == cloudId).ToList();
        }

        public static List<SubclientDataSourceInfo> GetSubclientsInfo(List<int> subclientIds, AppMsg.CloudServerType cloudType, List<int> mailboxProps)
        {
            return subclientIds.Distinct().Select(id => Info(id, mailboxProps)).Where(i => i.CloudType == cloudType).ToList();
        }
    }
}
