/*
 * Holds UserSessionDetail rows, a long totalRecords count and one Error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetUserSessionDetailsResp
    {
        public Error err;
        public long totalRecords;
        public List<UserSessionDetail> userSessionList;
    }
}
