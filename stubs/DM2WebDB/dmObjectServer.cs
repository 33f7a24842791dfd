// Stand-in for the management server's object servers table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmObjectServer
    {
        public enum Columns_GetObjectServers
        {
            ccn,
            id,
            name,
            clientHostName,
            appTypeId,
            suid,
            subName,
            content
        }
    }
}
