/*
 * Returns admin preference values, message strings and one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetAdminPrefResp
    {
        public List<AdminPreferenceValue> adminPrefList;
        public Error err;
        public List<string> messageList;
    }
}
