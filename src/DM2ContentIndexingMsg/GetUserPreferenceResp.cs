/*
 * Holds a list of UserPreferenceValue items from DM2ContentIndexingDataContract.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetUserPreferenceResp
    {
        public List<global::DM2ContentIndexingDataContract.UserPreferenceValue> userPrefList;
    }
}
