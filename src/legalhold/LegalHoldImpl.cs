/*
 * Answers legal hold queries by calling the dmLegalHold and dmLegalHoldItemsToBackup singletons,
 * reading the DataTables they return and copying fields into data contract responses. The storage
 * policy and summary lookups catch every exception and report it as a numbered entry in errList,
 * while the other methods let exceptions propagate to the caller. The summary merges two row
 * sources for one hold, a details row and an attribute row, with item counts and size. Logging
 * goes through GlobalInitializer's shared logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.common;
using pelvevel.utils;

using DM2ContentIndexingDataContract;
using DM2WebLib;
using DM2WebDB;

namespace com.pelvevel.biz.legalhold
{
    public class LegalHoldImpl
    {
        /// <summary>
        /// Returns the policy list only when the license check passes; otherwise, or on any
        /// exception, it returns a fresh response whose errList holds one error (5002 for no
        /// license, 5001 for failure), with the exception message only logged. A null request,
        /// userinfo or domain also ends in the 5001 branch because all access sits inside the try.
        /// </summary>
        public LHStoragePolicyResp GetLegalHoldStoragePolicy(LHStoragePolicyReq lhRetPolicyReq)
        {
            string logComponent = "LegalHoldImpl:GetLegalHoldStoragePolicy";
            LHStoragePolicyResp resp = null;
            try
            {
                var legalhold = dmLegalHold.instance();
                if (legalhold.IsLegalHoldLicenseValid())
                {
                    DataTable dt = null;
                    // isCS users are looked up by user name alone; other users also pass the
                    // domain name and the request groups converted by LHUtils.getGroupList.
                    if (lhRetPolicyReq.userinfo.domain.isCS)
                    {
                        dt = legalhold.GetLegalHoldStoragePolicy(lhRetPolicyReq.userinfo.userName);
                    }
                    else
                    {
                        dt = legalhold.GetLegalHoldStoragePolicy(lhRetPolicyReq.userinfo.userName, lhRetPolicyReq.userinfo.domain.domainName, LHUtils.getGroupList(lhRetPolicyReq.groups));
                    }
                    resp = LHUtils.GetLegalHoldSPList(dt);
                }
                else
                {
                    resp = new LHStoragePolicyResp();
                    resp.errList = new List<Error>();
                    resp.errList.Add(utils.AddError(5002, "Legal Hold License does not exists.", logComponent));
                    GlobalInitializer.getLogger().DebugLvl(logComponent, 1, "Legal Hold License does not exists.");
                }
            }
            catch (Exception e)
            {
                resp = new LHStoragePolicyResp();
                resp.errList = new List<Error>();
                resp.errList.Add(utils.AddError(5001, "Error while getting legal hold storage policy.", logComponent));
                GlobalInitializer.getLogger().DebugLvl(logComponent, 1, e.Message);
            }
            return resp;
        }
        /// <summary>
        /// Returns null when either argument is null or empty or when no row matches; otherwise
        /// only the first returned row is converted, with userGuid passed into the container.
        /// </summary>
        public DM2ContentIndexingDataContract.Container getLegalHold(string LHName, string userGuid)
        {
            DM2ContentIndexingDataContract.Container cont = null;

            if ((!string.IsNullOrEmpty(LHName)) && (!string.IsNullOrEmpty(userGuid)))
            {
                DataTable dt = dmLegalHold.instance().Exists(LHName, 0);

                if ((null != dt) && (dt.Rows.Count > 0))
                {
                    cont = LHUtils.ConvertDTToContainer(dt.Rows[0], userGuid);
                }
            }

            return cont;
        }
        public bool isLegalHoldNameExist(string LHNameToValidate)
        {
            // A null or empty name returns false without a database call; whitespace-only names
            // are still passed through to Exists.
            if ((null != LHNameToValidate) && (LHNameToValidate != string.Empty))
            {
                return dmLegalHold.instance().Exists(LHNameToValidate);
            }
            return false;
        }
        /// <summary>
        /// Builds the summary in stages: the details row supplies groups, storage policy, default
        /// retention and last append time; the attribute row from Select supplies description,
        /// extended retention, create time and creator; counts and size come from
        /// dmLegalHoldItemsToBackup. A null or empty id returns an empty response with no error,
        /// missing details add error 5007, and any exception is logged and added as error 1003.
        /// </summary>
        public LHSummaryResp PopulateLegalHoldSummary(string LHId)
        {
            const string logComponent = "LegalHoldImpl:PopulateLegalHoldSummary";
            // Read once up front so the serialization in the final verbose log only runs at level
            // 5 or above, the same threshold as GlobalInitializer.IsVerbose.
            bool isVerboseLog = GlobalInitializer.getLogger().GetLogLevel() >= 5;

            DM2ContentIndexingDataContract.LHSummaryResp response = new DM2ContentIndexingDataContract.LHSummaryResp();
            response.errList = new List<Error>();
            try
            {
                GlobalInitializer.getLogger().DebugLvl(logComponent, 2, "Input LH id [{0}]", LHId);
                if ((null != LHId) && (LHId.Length > 0))
                {
                    var dm2legalhold = dmLegalHold.instance();
                    DataTable dt = dm2legalhold.getLegalHoldDetails(LHId);
                    if ((null != dt) && (null != dt.Rows) && (dt.Rows.Count > 0))
                    {
                        //Response
                        response.accessibleGroups = dt.Rows[0][dmLegalHold.GetLegalHoldDetails_Columns.groups.ToString()].ToString();
                        response.retentionPolicy = dt.Rows[0][dmLegalHold.GetLegalHoldDetails_Columns.storage_policy.ToString()].ToString();
                        string defaultRetention = Convert.ToString(dt.Rows[0][dmLegalHold.GetLegalHoldDetails_Columns.default_retention.ToString()]);
                        response.defaultRetention = defaultRetention;
                        // Treated like DateTime.MinValue as a no-retention marker in the extended
                        // retention check below.
                        DateTime defaultDateTime = new DateTime(1900, 1, 1);

                        DateTime dtRetention;

                        DataTable dtAttributes = dm2legalhold.Select(LHId);
                        if (null != dtAttributes && null != dtAttributes.Rows && dtAttributes.Rows.Count > 0)
                        {
                            if (dtAttributes.Rows[0][dmLegalHold.Columns.description.ToString()] != DBNull.Value)
                            {
                                response.legalHoldDesc = dtAttributes.Rows[0][dmLegalHold.Columns.description.ToString()].ToString();
                            }
                            else
                            {
                                response.legalHoldDesc = "";
                            }
                            //extended retention
                            if (dtAttributes.Rows[0][dmLegalHold.Columns.retention.ToString()] != DBNull.Value)
                            {
                                dtRetention = Convert.ToDateTime(dtAttributes.Rows[0][dmLegalHold.Columns.retention.ToString()]);
                            }
                            else
                            {
                                // A null retention is mapped to MinValue so it falls into the No
                                // Retention branch.
                                dtRetention = DateTime.MinValue.Date;
                            }
                            // Compared by day only: a null value or 1900-01-01 gives No Retention,
                            // 9999-12-31 (MaxValue.Date) gives Infinite, and any other date
                            // becomes a Unix time string.
                            if ((dtRetention.Date == DateTime.MinValue.Date) || (dtRetention.Date == defaultDateTime.Date))
                            {
                                response.extendedRetention = "No Retention";
                            }
                            else if (dtRetention.Date == DateTime.MaxValue.Date)
                            {
                                response.extendedRetention = "Infinite";
                            }
                            else
                            {
                                response.extendedRetention = WebUtilities.getUnixTimeFromDateTime(dtRetention).ToString();
                            }
                            #region Response - cloudsystem
                            object createTimeObj = dtAttributes.Rows[0].Field<DateTime>(dmLegalHold.Columns.create_time.ToString());
                            if ((null != createTimeObj) && (createTimeObj is DateTime))
                            {
                                response.createTime = Utilities.getUnixTimeFromDateTime((DateTime)createTimeObj);
                            }
                            string strUserGuid = dtAttributes.Rows[0].Field<string>(dmLegalHold.Columns.create_by.ToString());
                            if (!string.IsNullOrWhiteSpace(strUserGuid))
                            {
                                int userid = 0;
                                string userName = string.Empty;
                                // Copied so the ref call cannot change strUserGuid, which the
                                // failure log below still prints.
                                string userGuid = strUserGuid;
                                // GetUserInfo fills the ref arguments; the name is used only when
                                // the call succeeds with a positive user id, otherwise createdBy
                                // stays unset and only a level 3 message is logged.
                                bool ret = dmSecurity.GetUserInfo(ref userid, ref userGuid, ref userName);
                                if (ret && (userid > 0))
                                {
                                    response.createdBy = userName;
                                }
                                else
                                {
                                    GlobalInitializer.getLogger().DebugLvl(logComponent, 3, "User info cant be found for the input userGuid : [{0}]", strUserGuid);
                                }
                            }
                            else
                            {
                                GlobalInitializer.getLogger().DebugLvl(logComponent, 3, "User Guid value is empty");
                            }
                            #endregion
                        }
                        else
                        {
                            // Without an attribute row the description is blank and extended
                            // retention reads Unavailable, but last append time, counts and size
                            // are still filled.
                            response.legalHoldDesc = "";
                            response.extendedRetention = "Unavailable";
                            GlobalInitializer.getLogger().DebugLvl(logComponent, 1, "No legal hold exitst for legal hold id : [{0}]", LHId);
                        }

                        // Null gives N/A, exactly MinValue or MaxValue gives 0, and any other
                        // value gives a Unix time string; unlike the retention check, this
                        // compares full values, not just dates.
                        if (dt.Rows[0][dmLegalHold.GetLegalHoldDetails_Columns.last_append_time.ToString()] != DBNull.Value)
                        {
                            DateTime dtAppendTime = Convert.ToDateTime(dt.Rows[0][dmLegalHold.GetLegalHoldDetails_Columns.last_append_time.ToString()]);
                            if ((dtAppendTime == DateTime.MinValue) || (dtAppendTime == DateTime.MaxValue))
                            {
                                response.lastAppendTime = "0";
                            }
                            else
                            {
                                response.lastAppendTime = Utilities.getUnixTimeFromDateTime(dtAppendTime).ToString();
                            }
                        }
                        else
                        {
                            response.lastAppendTime = "N/A";
                        }

                        var legalHoldItemsToBackup = dmLegalHoldItemsToBackup.instance();

                        // contents counts items with status New and failedContents those with
                        // status Failed, both through the same count call with the same flags.
                        int intCount = legalHoldItemsToBackup.GetLegalHoldItemsCount(LHId, dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.New.ToString(), true, true);
                        response.contents = intCount;
                        intCount = 0;
                        intCount = legalHoldItemsToBackup.GetLegalHoldItemsCount(LHId, dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.Failed.ToString(), true, true);
                        response.failedContents = intCount;


                        // Size covers only New items and is turned into a display string by
                        // Utilities.getSizeString.
                        double dblsize = legalHoldItemsToBackup.GetLegalHoldItemsSize(LHId, dmLegalHoldItemsToBackup.LegalHoldItems_BackupStatus.New.ToString());
                        response.size = Utilities.getSizeString(dblsize);
                    }
                    else
                    {
                        // Error 5007 is the only content of the response in this case; all other
                        // fields stay at their defaults.
                        response.errList.Add(utils.AddError(5007, "No Legal Hold detail found for id: " + LHId, logComponent));
                    }
                }

                // Also runs when the id was empty or error 5007 was added, so the logged response
                // may be empty.
                if (isVerboseLog)
                {
                    GlobalInitializer.getLogger().DebugLvl(logComponent, 5, "Response String  for input [{0}] is [{1}] ", LHId, utils.EncodeWrapper(response));
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException(logComponent, e);
                // Unlike GetLegalHoldStoragePolicy, the error carries the full exception text
                // including its stack trace, and the response keeps any fields set before the
                // failure.
                response.errList.Add(utils.AddError(1003, e.ToString(), logComponent));
            }

            return response;
        }
        /// <summary>
        /// Method to populate legal hold detail
        /// </summary>
        /// <param name="backupSetID"></param>
        /// <returns>Hold detail data contract</returns>
        public LegalHoldDetail PopulateLegalHoldDetail(int backupSetID)
        {
            string logComponent = "LegalHoldImpl:PopulateLegalHoldDetail";
            DataTable dt = null;
            LegalHoldDetail lhDetail = new LegalHoldDetail();

            lhDetail.backupSetId = backupSetID;
            dt = dmLegalHold.instance().getLegalHoldDetails(backupSetID);

            if (null != dt && null != dt.Rows && dt.Rows.Count > 0)
            {
                lhDetail.policyName = dt.Rows[0][dmLegalHold.GetLegalHoldDetails_Columns.storage_policy.ToString()].ToString();
                string defaultRetention = Convert.ToString(dt.Rows[0][dmLegalHold.GetLegalHoldDetails_Columns.default_retention.ToString()]);
                lhDetail.retention = defaultRetention;
            }
            else
            {
                lhDetail.errList = new List<Error>();
                lhDetail.errList.Add(utils.AddError(5006, "There is no legal hold information found on Legal Hold ID:" + backupSetID.ToString(), logComponent));
            }
            return lhDetail;
        }
        /// <summary>
        /// To delete legal hold items which is on jobs that no longer exists
        /// </summary>
        public bool PruneLegalHoldItemsToBackup(string compPolicyId, int jobId)
        {
            // Delegates directly, so the result and any exception come from
            // dmLegalHoldItemsToBackup unchanged.
            return dmLegalHoldItemsToBackup.instance().PruneLegalHoldItemsToBackup(compPolicyId, jobId);
        }
    }
}
