/*
 * Decides whether a user may save a new search query and returns a status code instead of
 * throwing. It rejects null or global-mode requests, a query name already saved for the user in
 * the given container, and users already at their per-mode saved-query limit.
 */
using System;
using System.Linq;
using static DM2WebDB.dmInterface;
using DM2WebDB;
using DM2WebLib;
using System.Data;

using DM2ContentIndexingDataContract;
using com.pelvevel.biz.legacy;


namespace com.pelvevel.biz.query
{
    public class QueryImpl
    {
        public int canSaveQuery(SearchQuery request)
        {
            EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
            // Starts as the internal-error code, so any exception caught below returns that code;
            // only passing every check sets Success.
            int error = IdxStrConstants.IdxStrCodes.InternalErrorBegins;
            try
            {
                if (request == null || request.searchReq == null || request.searchReq.mode == SiteMode.global)
                {
                    return IdxStrConstants.IdxStrCodes.InvalidArgument;
                }

                IdmQuery dq = dmQuery.instance();

                // Check if query name already exists.
                DataTable qtable = dq.Select(request.userGuid, request.queryName, dmQuery.DMQueryAttributes.usedInSearch, request.commServContainerGuid);
                if (qtable != null && qtable.Rows.Count > 0)
                {
                    return IdxStrConstants.IdxStrCodes.QueryNameAlreadyExists;
                }

                // Check if query limit exceeded per user.
                int currentqueryCount = dq.getUserQueryCount(request.userGuid);
                UserPreferences userPref = new UserPreferences();
                // The limit is looked up per user and per site mode, and an empty or absent value
                // means no limit. With 10 saved queries and a limit of "10" the request is
                // refused; with 9 it is allowed. A non-numeric value makes int.Parse throw, which
                // ends in the internal-error code.
                string preferenceValue = userPref.getPreference(request.userGuid, request.searchReq.mode.ToString(), EDMUserPreference.MAXUSERQUERIES.ToString());
                if (!string.IsNullOrEmpty(preferenceValue))
                {
                    if (currentqueryCount >= int.Parse(preferenceValue))
                    {
                        return IdxStrConstants.IdxStrCodes.UserCannotSaveMoreQueries;
                    }
                }
                error = IdxStrConstants.IdxStrCodes.Success;
            }
            catch (Exception ex)
            {
                logger.logException("QueryImpl::canSaveQuery()", ex);
            }
            return error;
        }
    }
}
