// Stand-in for the management server's search-parameter preferences.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSearchParamPreference
    {
        // Preferred values are searchParamPreference rows: paramId (or paramName), userGuid, value.
        public object GetSearchParamPreference(int paramId, string userGuid)
        {
            return WebDbStore.Value("searchParamPreference", "value", "paramId", paramId, "userGuid", userGuid)
                ?? WebDbStore.Value("searchParameter", dmSearchParameter.Columns.DefaultValue.ToString(), dmSearchParameter.Columns.ID.ToString(), paramId);
        }

        public bool SaveParamPreference(string paramName, string userGuid, string value)
        {
            string paramId = WebDbStore.Value("searchParameter", dmSearchParameter.Columns.ID.ToString(), dmSearchParameter.Columns.Name.ToString(), paramName);
            return paramId != null && WebDbStore.Upsert("searchParamPreference", new object[] { "paramId", paramId, "userGuid", userGuid }, "value", value) > 0;
        }
    }
}
