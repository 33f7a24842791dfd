// Stand-in for the management server's search parameters table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSearchParameter
    {
        public enum Columns
        {
            ID,
            Name,
            Type,
            Separator,
            ParamValues,
            DefaultValue
        }

        public DataTable GetSearchParameter()
        {
            return WebDbStore.ToTable("searchParameter", WebDbStore.Select("searchParameter"), Enum.GetNames(typeof(Columns)));
        }
    }
}
