using DM2ContentIndexingMsg;
using com.pelvevel.biz.dataService;

namespace com.pelvevel.biz.search
{
    /// <summary>Calls of the search classes that name the parameters their own way.</summary>
    internal static class SearchCalls
    {
        /// <summary>The mailbox delegates of the user and groups, on the commcell the service type names.</summary>
        internal static void execute(this MBUserDelegateMapImpl delegates, ref DataServiceResp resp, int serviceType, string userGUID, string userGroupGUIDS)
        {
            delegates.execute(ref resp, serviceType, userGUID, userGroupGUIDS);
        }
    }
}
