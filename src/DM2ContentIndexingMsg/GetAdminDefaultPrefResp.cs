/*
 * Returns default admin preferences, a list of view data items and one error.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetAdminDefaultPrefResp
    {
        public List<AdminPrefDefaultValue> adminDefPrefList;
        public Error err;
        public List<dataitemdetails.DataItemObject> viewNames;
    }
}
