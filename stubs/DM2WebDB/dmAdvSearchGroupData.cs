// Stand-in for the management server's advanced-search groups table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAdvSearchGroupData
    {
        public enum Columns
        {
            GroupID,
            GroupName,
            InterGroupOperators,
            IntraGroupOperators,
            MaxCount
        }

        public DataTable GetAdvSearchGroupData(string viewName, int groupId)
        {
            return WebDbStore.EnumTable(typeof(Columns), WebDbStore.Select("advSearchGroup", "viewName", viewName).Where(g => groupId <= 0 || WebDbStore.Int(g, "GroupID") == groupId),
                Columns.InterGroupOperators, typeof(string), Columns.IntraGroupOperators, typeof(string));
        }
    }
}
