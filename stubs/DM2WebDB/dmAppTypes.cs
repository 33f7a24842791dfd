// Stand-in for the management server's application types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmAppTypes
    {
        public DataTable GetAppTypes()
        {
            DataTable t = WebDbStore.NewTable("AppTypeId", typeof(int), "IsEmailAppType", typeof(int));
            foreach (Dictionary<string, string> a in WebDbStore.Select("appType"))
                t.Rows.Add(WebDbStore.Int(a, AppTypeDataColumns.apptypeid.ToString()), WebDbStore.Int(a, AppTypeDataColumns.isemailapp.ToString()));
            return t;
        }
    }
}
