// Stand-in for the management server's containers (review sets, download sets) tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmContainer
    {
        public enum Container_Access
        {
            C_FP_CONTAINER_EDIT,
            RESTORE,
            Spec_DownloadSet_Read_Write,
            DM_CONTAINER_ACCESS_EDIT,
            DM_CONTAINER_ACCESS_RESTORE,
            DELETE,
            EDIT,
            VIEW,
            SHARE,
            TAKE_OWNERSHIP,
            NO_ACCESS,
            ALL_ACCESS,
            PERMISSION_MANAGE
        }
    }
}
