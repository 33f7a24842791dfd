/*
 * One where-clause condition of a query, with the operator joining it.
 */
namespace databrowseMsg
{
    public class Criteria
    {
        public LogicalOperator connector;
        public FilteredBrowseCriteriaValue criteria;
    }
}
