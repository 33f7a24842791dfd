/*
 * Asks for legal hold storage policies for a list of groups and a user.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class LHStoragePolicyReq
    {
        public List<string> groups;
        public UserInfo userinfo;
    }
}
