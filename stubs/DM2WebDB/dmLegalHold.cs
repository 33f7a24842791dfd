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

        public bool Exists(string legalHoldName)
        {
            return Exists(legalHoldName, 0).Rows.Count > 0;
        }

        /// <summary>The legal holds of the name other than the given one (legalHold rows with the columns of Columns).</summary>
        public DataTable Exists(string legalHoldName, int legalHoldId)
        {
            return Table(WebDbStore.Select("legalHold", Columns.LHName.ToString(), legalHoldName).Where(l => WebDbStore.Int(l, Columns.LHId.ToString()) != legalHoldId));
        }

        public DataTable Select(string legalHoldId)
        {
            return Table(WebDbStore.Select("legalHold", Columns.LHId.ToString(), legalHoldId));
        }

        private static DataTable Table(IEnumerable<Dictionary<string, string>> rows)
        {
            return WebDbStore.EnumTable(typeof(Columns), rows, Columns.create_time, typeof(DateTime), Columns.retention, typeof(DateTime));
        }

        public DataTable getLegalHoldDetails(int backupSetId)
        {
            return WebDbStore.EnumTable(typeof(GetLegalHoldDetails_Columns), WebDbStore.Select("legalHold", "backupSetId", backupSetId));
        }

        public DataTable getLegalHoldDetails(string legalHoldId)
        {
            return WebDbStore.EnumTable(typeof(GetLegalHoldDetails_Columns), WebDbStore.Select("legalHold", Columns.LHId.ToString(), legalHoldId));
        }

        /// <summary>The legal-hold storage policies the user may use (legalHoldStoragePolicy rows with the columns of GetLegalHoldStoragePolicy_Columns).</summary>
        public DataTable GetLegalHoldStoragePolicy(string userName)
        {
            int userId = dmSecurity.getUserIdFromUserName(userName);
            return WebDbStore.EnumTable(typeof(GetLegalHoldStoragePolicy_Columns), WebDbStore.Select("legalHoldStoragePolicy")
                .Where(p => new dmSecurity().CheckPermissionOnEntity(userId, 1, 17, WebDbStore.Int(p, "LHSpId"))), GetLegalHoldStoragePolicy_Columns.LHSpRetDays, typeof(int));
        }

        public DataTable GetLegalHoldStoragePolicy(string userName, string domainName, object groupList)
        {
            return GetLegalHoldStoragePolicy(userName);
        }
    }
}
