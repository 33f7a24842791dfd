// Stand-in for the native QSDK API (QSDKApiCsWrapper.QSDKApi.QsdkApiWrapper): job kills go to the management-server stand-in's jobs, Base64 is computed, Exchange servers are not reachable.
using System;
using System.Text;

namespace QSDKApiCsWrapper.QSDKApi
{
    public static class QsdkApiWrapper
    {
        /// <summary>Marks the job killed in the management-server stand-in; 0 when the job was found Running or Waiting, else 2 and nothing changes
        /// (also for another user's job when the user is not master, and for a job that has ended).</summary>
        public static uint CVJobControlGUIAPI_Kill(string webServerHost, string focus, string commServeName, long jobId, int userId)
        {
            DM2WebDB.dmSecurity security = new DM2WebDB.dmSecurity();
            if (DM2WebDB.WebDbStore.IntValue("job", "userId", "job_id", jobId) != userId && !security.GetGroupIdsOfUser(userId).Contains(security.GetMasterGroupID()))
                return 2u;
            if (Array.IndexOf(new[] { "Running", "Waiting" }, DM2WebDB.WebDbStore.Value("job", "status", "job_id", jobId)) < 0)
                return 2u;
            DM2WebDB.WebDbStore.Insert("jobKill", "jobId", jobId, "userId", userId, "webServerHost", webServerHost, "commServe", commServeName);
            int killed = DM2WebDB.WebDbStore.Update("job", new object[] { "job_id", jobId }, "status", "Killed", "job_end_time", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            return killed > 0 ? 0u : 2u;
        }

        /// <summary>Appends the Base64 of the text's UTF-8 bytes to output, if it fits in maxLength characters.</summary>
        public static bool encodeBase64(string text, int length, StringBuilder output, int maxLength)
        {
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            if (encoded.Length > maxLength)
                return false;
            output.Append(encoded);
            return true;
        }

        /// <summary>Asks the Exchange server for the message's URL: no Exchange server is reachable from here, so it answers false.</summary>
        public static bool fetchMsgUrl(string exchServerName, int evmgrcPort, int ipFamilyPref, string linkOwners, string instanceName, StringBuilder msgUrl)
        {
            DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("QsdkApiWrapper::fetchMsgUrl", 2, "No Exchange server [{0}:{1}] reachable for [{2}]", exchServerName, evmgrcPort, linkOwners);
            return false;
        }
    }
}
