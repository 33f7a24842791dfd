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
    }
}
