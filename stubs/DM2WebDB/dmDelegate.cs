// Stand-in for the management server's mailbox delegates table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmDelegate
    {
        public enum Column
        {
            ownerGuid,
            delegateGuid,
            mailbox,
            delegateAccess
        }

        public DataTable GetDelegateInfo(string userGuid)
        {
            return WebDbStore.ToTable("delegate", WebDbStore.Select("delegate", "ownerGuid", userGuid), Enum.GetNames(typeof(Column)));
        }
    }
}
