using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Binds the criteria groups of one filter group, with supplementary groups (e.g. security) and
    /// the operators joining them.
    /// </summary>
    public class CriteriaGroupBinder
    {
        public string GroupName;
        public IRBooleanOperator GroupsBindingOperator = IRBooleanOperator.AND;
        public IRBooleanOperator SupplementaryGroupBoolOperator = IRBooleanOperator.OR;
        public IRBooleanOperator SupplementaryGroupBindingOperator = IRBooleanOperator.OR;
        public List<IRFilterCriteriaGroup> Groups = new List<IRFilterCriteriaGroup>();
        public List<IRFilterCriteriaGroup> SupplementaryCriteria = new List<IRFilterCriteriaGroup>();

        public CriteriaGroupBinder() { }

        public CriteriaGroupBinder(string groupName)
        {
            GroupName = groupName;
        }

        public void AddSupplementaryCriteria(IRFilterCriteriaGroup criteria)
        {
            if (criteria != null)
            {
                SupplementaryCriteria.Add(criteria);
            }
        }
    }
}
