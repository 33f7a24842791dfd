using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Compliance searches on the classic engine: a compliance user sees every item, so no file or
    /// email security filter is added to the criteria.
    /// </summary>
    public class ComplianceSearchCriteria : FastSearchCriteria
    {
        protected override CriteriaGroupBinder BuildFileSecurityFilter(CriteriaGroupBinder criteriaBinder)
        {
            return criteriaBinder;
        }

        protected override CriteriaGroupBinder BuildEmailSecurityFilter(CriteriaGroupBinder criteriaBinder)
        {
            return criteriaBinder;
        }
    }
}
