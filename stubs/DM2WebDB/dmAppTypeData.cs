// Stand-in for the management server's application types table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAppTypeData
    {
        public dmAppTypeData GetAppTypeDataInstace()
        {
            return this;
        }

        public DataTable Select()
        {
            return WebDbStore.EnumTable(typeof(AppTypeDataColumns), WebDbStore.Select("appType"), AppTypeDataColumns.apptypeid, typeof(int));
        }
    }
}
