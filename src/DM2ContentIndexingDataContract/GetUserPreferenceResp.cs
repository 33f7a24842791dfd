/*
 * Returns preference values with a long total record count and one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetUserPreferenceResp
    {
        public Error err;
        public long totalRecords;
        public List<UserPreferenceValue> userPrefList;
    }
}
