/*
 * Carries a credential check reply: errors, a forced password change flag, a user GUID and a
 * token.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CheckCredentialResp
    {
        public List<Error> errList;
        public bool forcePasswordChange;
        public string userGUID;
        public string token;
    }
}
