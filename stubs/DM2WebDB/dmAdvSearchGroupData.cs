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
    }
}
