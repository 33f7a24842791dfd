using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// What a federated search looks for: the keyword and the bound content and security filter groups.
    /// </summary>
    public class IRSearchCriteria
    {
        public string Identifier;
        public string keyword;
        public IRBooleanOperator KeywordSearchFilterBindOperator = IRBooleanOperator.AND;
        public List<CriteriaGroupBinder> ContentFilterBindings = new List<CriteriaGroupBinder>();
        public List<CriteriaGroupBinder> SecurityFilterBindings = new List<CriteriaGroupBinder>();

        public IRSearchCriteria()
        {
        }

        /// <summary>
        /// A copy for one engine; the filter groups are shared, the lists holding them are not.
        /// </summary>
        public IRSearchCriteria(IRSearchCriteria source)
        {
            Identifier = source.Identifier;
            keyword = source.keyword;
            KeywordSearchFilterBindOperator = source.KeywordSearchFilterBindOperator;
            ContentFilterBindings.AddRange(source.ContentFilterBindings);
            SecurityFilterBindings.AddRange(source.SecurityFilterBindings);
        }

        public void AddContentFilterBinding(CriteriaGroupBinder binder, List<IRFilterCriteriaGroup> groups)
        {
            ContentFilterBindings.Add(Bind(binder, groups));
        }

        public void AddSecurityFilterBinding(CriteriaGroupBinder binder, List<IRFilterCriteriaGroup> groups)
        {
            SecurityFilterBindings.Add(Bind(binder, groups));
        }

        private static CriteriaGroupBinder Bind(CriteriaGroupBinder binder, List<IRFilterCriteriaGroup> groups)
        {
            binder.Groups.AddRange(groups ?? new List<IRFilterCriteriaGroup>());
            return binder;
        }
    }
}
