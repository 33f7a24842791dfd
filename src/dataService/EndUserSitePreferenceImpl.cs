/*
 * Picks the end-user view for the shared site preference lookup by returning the name of
 * SiteMode.ENDUSER.
 */
using System;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.dataService
{
    public class EndUserSitePreferenceImpl : SitePreferenceImpl
    {
        protected override String getViewName()
        {
            return SiteMode.ENDUSER.ToString();
        }
    }
}
