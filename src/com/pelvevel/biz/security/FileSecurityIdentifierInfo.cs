using System.Collections.Generic;

namespace com.pelvevel.biz.security
{
    // Directory identifiers a file's access lists are matched against for one user.
    public class FileSecurityIdentifierInfo
    {
        public bool IsActiveDirectoryUser;
        public string UserSID;
        public List<string> UserAndGroupSIDs = new List<string>();
    }
}
