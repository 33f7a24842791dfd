/*
 * Returns shareable users and groups with their capabilities, plus a list of errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetAllUserAndGroupListResp
    {
        public List<Error> errlist;
        public ShareUserAndGroupCapabilityList shareUserAndGroupCapabilityList;
    }
}
