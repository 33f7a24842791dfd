/*
 * Base class for the site-specific preference services. execute builds a request for the single
 * given user, sorted ascending by prefName. getUserPreferences takes the view name from the
 * subclass, sets site mode to DEFAULT and replaces resp.userPreferences with the list the lookup
 * returns. Subclasses change only getViewName. An exception is logged and recorded as
 * SITE_PREFERENCE_IMPL_ERROR with the exception message.
 */
using System;
using DM2ContentIndexingMsg;
using System.Collections.Generic;
using com.pelvevel.biz.legacy;
using UserPreferenceValue = DM2ContentIndexingDataContract.UserPreferenceValue;

namespace com.pelvevel.biz.dataService
{
    public abstract class SitePreferenceImpl : IDataService
    {
        public void execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
                resp.errList = new List<Error>();

            if (resp.userPreferences == null)
                resp.userPreferences = new List<UserPreferenceValue>();

            GetUserPreferenceReq req = new GetUserPreferenceReq();
            req.pagingConfig = new PagingConfig();
            req.pagingConfig.sortDirection = SortDir.ASC;
            req.pagingConfig.sortField =  "prefName";
            req.userGUIDs = new List<string>();
            req.userGUIDs.Add(userGUID);
            getUserPreferences(ref resp, req);
        }
       
        protected void getUserPreferences(ref DataServiceResp resp, GetUserPreferenceReq request)
        {
            // GetType() logs the runtime subclass, which shows which site's view was requested.
            GlobalInitializer.getLogger().DebugLvl("SitePreferenceImpl::getUserPreferences", 3, "Request received by data service: [{0}]", GetType());
            try
            {
                request.viewName = getViewName();

                UserPreferences userPref = new UserPreferences();
                // The site mode is always DEFAULT. The view name alone tells the sites apart.
                request.siteMode = SiteMode.DEFAULT;
                GetUserPreferenceResp res = userPref.getUserSitePreferences(request);

                // This replaces the list created in execute rather than adding to it, and it is
                // whatever the lookup returned.
                resp.userPreferences = res.userPrefList;
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("SitePreferenceImpl::getUserPreferences", e);
                resp.errList.Add(DataServiceImpl.createErrorObj((Int32)ServerErrorCodes.SITE_PREFERENCE_IMPL_ERROR, e.Message));
            }
        }

        /// <summary>
        /// The base returns an empty view name. Subclasses override this to return a site mode's
        /// name.
        /// </summary>
        protected virtual String getViewName()
        {
            return "";
        }


        public void refresh()
        {
        }
    }
}
