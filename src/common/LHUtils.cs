/*
 * Turns legal-hold database results into contract objects. It converts rows of storage policies
 * and legal holds into response objects, copies a group list, and normalises boundary dates. Raw
 * retention dates become sentinel periods and the markers "MIN" and "MAX".
 */
using DM2ContentIndexingDataContract;
using DM2WebLib.Utils;
using DP_Global.CLogger;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using cvConverters;
using static DM2WebDB.dmLegalHold;

namespace com.pelvevel.biz.common
{
    public static class LHUtils
    {
        /// <summary>
        /// Together these form 1900-01-01, which ConvertDTToContainer treats as "no retention"
        /// alongside DateTime.MinValue.
        /// </summary>
        private const int AD_CONVENTION_MIN_DATE_YEAR = 1900;
        private const int AD_CONVENTION_MIN_DATE_MONTH = 1;
        private const int AD_CONVENTION_MIN_DATE_DAY = 1;

        /// <summary>
        /// Each row becomes one policy entry with its id, name and retention days copied as
        /// strings. A null or empty table gives an empty list plus error 5001, so lhSPDataList is
        /// never null.
        /// </summary>
        public static LHStoragePolicyResp GetLegalHoldSPList(DataTable SPListDT)
        {
            LHStoragePolicyResp retValue = new LHStoragePolicyResp();
            retValue.lhSPDataList = new List<LHStoragePolicyData>();

            if (SPListDT != null && SPListDT.Rows.Count > 0) {
                LHStoragePolicyData lhSPInstance = null;
                for (int i = 0; i< SPListDT.Rows.Count; i++)
                {
                    DataRow row = SPListDT.Rows[i];
                    lhSPInstance = new LHStoragePolicyData();
                    lhSPInstance.LegalHoldSPID = row[GetLegalHoldStoragePolicy_Columns.LHSpId.ToString()].ToString();
                    lhSPInstance.LHSPName = row[GetLegalHoldStoragePolicy_Columns.LHSpName.ToString()].ToString();
                    lhSPInstance.LHDefRetentionDays = row[GetLegalHoldStoragePolicy_Columns.LHSpRetDays.ToString()].ToString();
                    retValue.lhSPDataList.Add(lhSPInstance);
                }
            }
            else
            {
                retValue.errList = new List<Error>();
                retValue.errList.Add(utils.AddError(5001, 
                    "No Legal Hold policy exists.", 
                    "LHUtils:GetLegalHoldSPList"));
            }
            return retValue;
        }

        /// <summary>
        /// Copies the strings into an ArrayList in the same order. Null input returns null, while
        /// an empty list returns an empty ArrayList.
        /// </summary>
        public static ArrayList getGroupList(List<String> groupListString)
        {

            ArrayList groupList = null;

            if (groupListString != null)
            {
                groupList = new ArrayList();
                for (int i = 0; i < groupListString.Count; i++)
                {
                    groupList.Add(groupListString[i]);
                }
            }
            return groupList;
        }

        /// <summary>
        /// No time-zone conversion happens here. Any value other than the two sentinels is returned
        /// unchanged.
        /// </summary>
        public static DateTime getTimeInClientTZ(DateTime dateTime)
        {
            // DateTime.MinValue.Date equals DateTime.MinValue itself, while MaxValue.Date is
            // 9999-12-31 at midnight; both sentinel inputs map to DateTime.MinValue.
            if (!dateTime.Equals(DateTime.MinValue.Date) && !dateTime.Equals(DateTime.MaxValue.Date))
            {
                return dateTime;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Builds a LegalHold from one row and wraps it in a Container that repeats its name, id,
        /// attribute and description. The attribute and LHosId columns go through Convert, which
        /// throws on non-numeric text, so those columns must hold numbers.
        /// </summary>
        public static Container ConvertDTToContainer(DataRow eachRow, string userGuid)
        {

            LegalHold legalHold = null;
            Container container = new Container();
            legalHold = new LegalHold();

            legalHold.id = eachRow[Columns.LHId.ToString()].ToString();
            legalHold.createTime = 0;
            legalHold.description = eachRow[Columns.LHDescription.ToString()].ToString();
            if (legalHold.description == null)
            {
                legalHold.description = "";
            }
            legalHold.name = eachRow[Columns.LHName.ToString()].ToString();
            legalHold.attribute = Convert.ToUInt32(eachRow[Columns.LHAttribute.ToString()]);
            legalHold.legalHoldId = Convert.ToInt32(eachRow[Columns.LHosId.ToString()]);
            // A database null in the copy-type column defaults to 1, so only an explicit value of
            // 2 marks a reference copy.
            int isReferenceCopy = eachRow.Field<Int32?>(Columns.LHCopyType.ToString()) ?? 1;
            legalHold.isReferenceCopy = isReferenceCopy == 2 ? 1 : 0;
            legalHold.legalHoldOwnerType = DM2OwnerType.LEGAL_HOLD;
            legalHold.modifiedTime = 0;
            legalHold.retainReviewSet = 0;
            legalHold.storagePolicy = 0;
            legalHold.userId = userGuid;
            legalHold.emailIds = eachRow[Columns.LHEmail.ToString()].ToString();
            DateTime minTime = new DateTime(AD_CONVENTION_MIN_DATE_YEAR, AD_CONVENTION_MIN_DATE_MONTH, AD_CONVENTION_MIN_DATE_DAY);
            DateTime retTime;
            // When parsing fails, TryParse leaves retTime at DateTime.MinValue. The first branch
            // below therefore also handles an empty or unparseable retention column as "no
            // retention".
            DateTime.TryParse(eachRow[Columns.LHRet.ToString()].ToString(), out retTime);
            // The checks run in order: an unparsed value, then any time on 9999-12-31 as infinite
            // ("MAX"), then any time on 0001-01-01 or 1900-01-01 as none ("MIN"). For example,
            // "1900-01-01 10:00" becomes "MIN".
            if (retTime == DateTime.MinValue)
            {
                legalHold.retentionPeriod = Convert.ToInt32(Constants.NO_RETENTION);
                legalHold.retentionDate = "MIN";
            }
            else if(retTime.Date == DateTime.MaxValue.Date)
            {
                legalHold.retentionPeriod = Convert.ToInt32(Constants.INFINITE_RETENTION);
                legalHold.retentionDate = "MAX";
            }
            else if (retTime.Date == DateTime.MinValue.Date || retTime.Date == minTime.Date)
            {
                legalHold.retentionPeriod = Convert.ToInt32(Constants.NO_RETENTION);
                legalHold.retentionDate = "MIN";
            }
            else
            {
                // A real date keeps only its short date string, and retentionPeriod is not
                // assigned on this path.
                legalHold.retentionDate = retTime.ToShortDateString();
            }
            int APPIDToBackupsetId = -1;
            // A non-numeric app id gives backupsetId 0.
            if (int.TryParse(eachRow[Columns.LHAppId.ToString()].ToString(), out APPIDToBackupsetId))
            {
                legalHold.backupsetId = (UInt32)APPIDToBackupsetId;
            }
            else
            {
                legalHold.backupsetId = 0;

            }


            container.legalHold = legalHold;
            container.containerName = eachRow[Columns.LHName.ToString()].ToString();
            container.containerType = DM2EntityType.LEGAL_HOLD;
            container.containerGuid = eachRow[Columns.LHId.ToString()].ToString();
            container.attribute = Convert.ToInt32(eachRow[Columns.LHAttribute.ToString()]);
            container.comment = "";
            container.containerId = 0;
            container.containerOwnerType = DM2OwnerType.LEGAL_HOLD;
            container.description = eachRow[Columns.LHDescription.ToString()].ToString();


            return container;
        }

    }
}
