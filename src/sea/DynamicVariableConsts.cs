/*
 * Seven ${...} placeholder tokens for user attributes, and a method that lists them in declaration
 * order.
 */
using System.Collections.Generic;

namespace com.pelvevel.biz.sea
{
    public class DynamicVariableConsts
    {
        public const string USER_LOGIN = "${userlogin}";
        public const string USER_ALIAS = "${useralias}";
        public const string USER_EMAIL = "${useremail}";
        public const string USER_DISPLAYNAME = "${userdisplayname}";
        public const string USER_DOMAIN_NAME = "${userdomain}";
        public const string USER_GUID = "${userguid}";
        public const string USER_SID = "${usersid}";

        /// <summary>
        /// Builds a new list on each call, so a caller may change the result without affecting
        /// later calls.
        /// </summary>
        public static List<string> GetDynamicVariable()
        {
            return new List<string> { USER_LOGIN, USER_ALIAS , USER_EMAIL, USER_DISPLAYNAME, USER_DOMAIN_NAME, USER_GUID, USER_SID };
        }

    }
}
