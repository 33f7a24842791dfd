using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetUserPreferenceResp
    {
        public Error err;
        public int totalRecords;
        public List<UserPreferenceValue> userPrefList;
    }
}
