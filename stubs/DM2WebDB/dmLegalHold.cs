// Stand-in for the management server's legal holds; its licence is never valid here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmLegalHold
    {
        public enum GetLegalHoldStoragePolicy_Columns
        {
            LHSpId,
            LHSpName,
            LHSpRetDays
        }

        public enum GetLegalHoldDetails_Columns
        {
            groups,
            storage_policy,
            default_retention,
            last_append_time
        }

        public enum Columns
        {
            LHId,
            LHName,
            LHDescription,
            LHAttribute,
            LHosId,
            LHRet,
            LHEmail,
            LHCopyType,
            LHAppId,
            description,
            retention,
            create_time,
            create_by
        }

        public static dmLegalHold instance()
        {
            return new dmLegalHold();
        }

        /// <summary>No legal-hold licence is installed on the stand-in: always false, and nothing sets it.</summary>
        public bool IsLegalHoldLicenseValid()
        {
            return false;
        }

        public DataTable Exists(string legalHoldName, int legalHoldId)
        {
            return WebDbStore.EnumTable(typeof(Columns), WebDbStore.Select("legalHold").Where(l => WebDbStore.Str(l, "name") == legalHoldName && WebDbStore.Int(l, "id") != legalHoldId), Columns.create_time, typeof(DateTime));
        }

        public DataTable getLegalHoldDetails(int backupSetId)
        {
            return WebDbStore.EnumTable(typeof(GetLegalHoldDetails_Columns), WebDbStore.Select("legalHold", "backupSetId", backupSetId));
        }
    }
}
