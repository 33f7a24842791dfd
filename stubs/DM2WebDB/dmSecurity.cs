// Stand-in for the management server's users, groups and security tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmSecurity
    {
        public enum OutColumns_GetUserNameFromGUID
        {
            Id,
            UserName,
            EntityType
        }

        public enum Columns_GetProviders
        {
            NONE,
            PROVIDER_NAME,
            PROVIDER_ID
        }

        public enum OutColumns_GetUserInfoFromDNName
        {
            USER_NAME,
            USER_GUID,
            DOMAIN
        }
    }
}
