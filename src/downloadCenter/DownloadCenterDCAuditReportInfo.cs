/*
 * Records an audit entry for a download-center package download without holding up the caller. Add
 * collects the managed thread id, job id, logged-in user and the client-location header on the
 * calling thread, then hands them to AddInternal on a thread-pool task. AddInternal fills a
 * DownloadCenterPushData from those values and from the package's database row, then posts it to
 * the audit report instance. Exceptions in both methods are caught and logged, so they do not
 * reach the caller.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using com.pelvevel.biz.DM2Audit;
using com.pelvevel.biz.security;
using CvEntitiesMsg;
using DM2WebDB;
using DM2WebDB.DownloadCenter;
using DM2WebLib;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.downloadCenter
{
    public class DownloadCenterDCAuditReportInfo
    {
        public static void Add(string sourceType, string client, string packageLocation, int packageid, int platformid, string downloadType)
        {
            int threadId;
            ulong jobId;
            UserEntity user;
            string clientIP;
            try
            {
                // These values are read here, before Task.Run, so the background task gets them as
                // they are on the request's own thread.
                jobId = ThreadSpecific.JobId;
                threadId = Thread.CurrentThread.ManagedThreadId;
                LogInInfo.GetLoggedInUserInfo(out user);
                clientIP = TokenHelper.GetWebRequestHeaderValue("client-location");

                // The task is not awaited, so Add returns at once; exceptions inside the task are
                // caught and logged by AddInternal.
                Task.Run(() => AddInternal(threadId, jobId, user, clientIP, sourceType, client, packageLocation, packageid, platformid, downloadType));
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException("DownloadCenterDCAuditReportInfo:Add", ex);
            }
        }

        private static void AddInternal(int threadId, ulong threadSpecificJobId, UserEntity user, string clientIP, string sourceType, string client, string packageLocation, int packageid, int platformid, string downloadType)
        {
            string fcn = "DownloadCenterDCAuditReportInfo:AddInternal";

            try
            {
                DownloadCenterPushData auditData = new DownloadCenterPushData();
                auditData.ThreadId = threadId;
                // With no logged-in user the entry is still posted, marked Unknown and without
                // user id, GUID or email.
                if (user != null)
                {
                    auditData.LoggedInUser = user.userName;
                    auditData.LoggedInUserGuid = user.userGUID;
                    auditData.LoggedInUserId = user.userId;
                    auditData.LoggedInEmail = dmSecurity.GetUserEmailFromUserId(user.userId);
                }
                else
                    auditData.LoggedInUser = "Unknown";

                auditData.ClientAddress = clientIP;
                auditData.PackageLocation = packageLocation;
                auditData.FileName = Path.GetFileName(packageLocation ?? String.Empty);

                DCServerType srcType = default(DCServerType);
                // A source type that does not parse as DCServerType leaves SourceType unset; a
                // parsed value is stored as the enum's string form.
                if (Enum.TryParse(sourceType.ToString(), out srcType))
                {
                    auditData.SourceType = srcType.ToString();
                }

                // Only the first matching row is used; with no rows the package fields stay unset,
                // but the entry is still posted.
                DataTable dt = new dbPackage().GetDCPackages(packageid, Convert.ToInt32(platformid), downloadType);
                if (dt != null && dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    auditData.CategoryName = dr.Field<string>(EDCPacakgesColumn.CategoryName.ToString());
                    string s = dr.Field<string>(EDCPacakgesColumn.CreateTime.ToString());
                    // Blank time strings are skipped, leaving those fields at their defaults.
                    if (!string.IsNullOrWhiteSpace(s))
                        auditData.CreateTime = s;
                    s = dr.Field<string>(EDCPacakgesColumn.ModifyTime.ToString());
                    if (!string.IsNullOrWhiteSpace(s))
                        auditData.ModifiedTime = s;
                    auditData.DownloadType = dr.Field<string>(EDCPacakgesColumn.Type.ToString());
                    auditData.PackageName = dr.Field<string>(EDCPacakgesColumn.PackageHandle.ToString());
                    auditData.PackageSize = dr.Field<long?>(EDCPacakgesColumn.PackageSizeInBytes.ToString());
                    auditData.ProductVersionName = dr.Field<string>(EDCPacakgesColumn.ProductVersionName.ToString());
                    auditData.SubCategoryName = dr.Field<string>(EDCPacakgesColumn.SubCategoryName.ToString());
                    auditData.PlatformId = dr.Field<int?>(EDCPacakgesColumn.PlatformId.ToString());
                    auditData.PackageId = dr.Field<int?>(EDCPacakgesColumn.PackageId.ToString());
                    auditData.PackagePlatformMappingId = dr.Field<int?>(EDCPacakgesColumn.PkgPlatformMappingId.ToString());
                }

                DownloadCenterDCAuditReport.Instance.PostData(auditData);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(fcn, ex);
            }
        }
    }
}
