// Stand-in for the management server's legal holds; its licence is never valid here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmLegalHold
    {
        public enum GetLegalHoldDetails_Columns
        {
            groups,
            storage_policy,
            default_retention,
            last_append_time
        }

        public enum Columns
        {
            description,
            retention,
            create_time,
            create_by
        }
    }
}
