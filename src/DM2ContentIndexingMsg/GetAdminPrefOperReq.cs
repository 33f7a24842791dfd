/*
 * Pairs an operation type with a list of admin preference values and an admin flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetAdminPrefOperReq
    {
        public List<AdminPreferenceValue> adminPrefList;
        public bool isAdminPref;
        public global::CommonMsg.OperationType operationType;
    }
}
