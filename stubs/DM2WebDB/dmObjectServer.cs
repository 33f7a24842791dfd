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

        public static dmObjectServer instance()
        {
            return new dmObjectServer();
        }

        public DataTable GetObjectServers(string userGuid, int serviceType)
        {
            return WebDbStore.EnumTable(typeof(Columns_GetObjectServers), WebDbStore.Select("objectServer").Where(o => serviceType == 0 || WebDbStore.Int(o, "serviceType") == serviceType),
                Columns_GetObjectServers.id, typeof(uint), Columns_GetObjectServers.appTypeId, typeof(uint), Columns_GetObjectServers.ccn, typeof(int), Columns_GetObjectServers.suid, typeof(int));
        }
    }
}
