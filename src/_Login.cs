using DM2ContentIndexingMsg;
using DM2WebDB;

namespace com.pelvevel.biz
{
    /// <summary>Users of the management server, as the search messages carry them.</summary>
    public class _Login
    {
        /// <summary>The user by GUID, else by name; for an unknown user only the name and GUID given (the callers' checks reject it).</summary>
        public static UserInfo GetUserInfoObject(string userName, string userGuid)
        {
            int userId = 0;
            if (!dmSecurity.GetUserInfo(ref userId, ref userGuid, ref userName))
                return new UserInfo { userName = userName, userGuid = userGuid };
            return new UserInfo
            {
                userName = userName,
                userGuid = userGuid,
                smtpAddress = dmSecurity.GetUserEmailFromUserId(userId)
            };
        }

        public static string getPasswordByGUID(string userGuid)
        {
            return WebDbStore.Value("user", "password", "userGuid", userGuid);
        }

        /// <summary>The directories (domains) users sign in through.</summary>
        public GetLogonListResp GetDomains(GetLogonListReq req)
        {
            return new GetLogonListResp { domains = global::com.pelvevel.biz.search.SearchUtils.GetDomains() };
        }
    }
}
