using System;
using System.Linq;
using DM2WebLib.DSEC;
using DM2WebLib.Framework;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// responsible for extracting dynamic information from the current logged in users
    /// </summary>
    public class DynamicVariableExpand
    {
        /// <summary>
        /// login name, may include domain name if authenticated to the AD
        /// </summary>
        public String userlogin { get; private set; }

        /// <summary>
        /// user alias
        /// </summary>
        public String useralias { get; private set; }

        /// <summary>
        /// user email
        /// </summary>
        public String useremail { get; private set; }

        /// <summary>
        /// user display name
        /// </summary>
        public String userdisplayname { get; private set; }

        /// <summary>
        /// domain name the user is associated with
        /// </summary>
        public String domainname { get; private set; }

        /// <summary>
        /// userguid associated with the user
        /// </summary>
        public String userguid { get; private set; }

        /// <summary>
        /// user sid
        /// </summary>
        public String usersid { get; private set; }

        /// <summary>
        /// Constructor with userId
        /// </summary>
        /// <param name="userId">associated userId to extract information from</param>
        public DynamicVariableExpand(Int32 userId)
        {
            // Every lookup below runs inside one try block, so a failure at any step leaves the
            // later properties null and only logs the user id and exception.
            String METHOD_NAME = "DynamicVariableExpand";
            try
            {
                // retrieve userguid
                userguid = DM2WebDB.dmSecurity.getUserGuidFromUserId(userId);

                // retrieve user credentials
                userlogin = DM2WebDB.dmSecurity.getUserName(userguid);
                // A backslash appears when the login carries a domain prefix; it is doubled so the
                // value survives later expansion into text that treats a backslash as an escape,
                // e.g. DOM\bob becomes DOM\\bob.
                if (!String.IsNullOrWhiteSpace(userlogin) && userlogin.Contains("\\"))
                {
                    userlogin = userlogin.Replace("\\", "\\\\");
                }

                // retrieve user profile
                userdisplayname = DM2WebDB.dmSecurity.GetUserDisplayNameFromUserId(userId);
                useremail = DM2WebDB.dmSecurity.GetUserEmailFromUserId(userId);

                // retrieve userinfo from active directory
                if (!String.IsNullOrWhiteSpace(userguid))
                {
                    // The directory lookup needs the guid, so it is skipped when the guid is
                    // blank, and useralias, domainname and usersid then stay null.
                    DM2ContentIndexingMsg.UserInfo uInfoObj = _Login.GetUserInfoObject(String.Empty, userguid);

                    if (uInfoObj != null)
                    {
                        useralias = uInfoObj.userName;
                        // The domain object may be absent, in which case domainname is null
                        // instead of throwing.
                        domainname = uInfoObj.domain?.domainName;
                        // The sid lookup takes the alias just read, so it must follow the alias
                        // assignment.
                        usersid = SEACommonUtils.retrieveUserSidFromAD(useralias, userguid, uInfoObj.domain);
                    }
                }
            }
            catch (Exception x)
            {
                LogUtil.getLogger().DebugLvl(METHOD_NAME, 1, "Exception for user : {0}", userId);
                LogUtil.getLogger().logException(METHOD_NAME, x);
            }
        }
    }
}
