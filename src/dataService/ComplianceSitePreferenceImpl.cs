/*
 * Picks the compliance view for the shared site preference lookup by returning the name of
 * SiteMode.COMPLIANCE.
 */
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.dataService
{
    public class ComplianceSitePreferenceImpl : SitePreferenceImpl
    {
        protected override string getViewName()
        {
            return SiteMode.COMPLIANCE.ToString();
        }
    }
}
