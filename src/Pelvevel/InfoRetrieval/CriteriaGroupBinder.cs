using System.Collections.Generic;
using System.Linq;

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

        // A single criteria group stands for a binder of that one group, and a binder for its first group.
        public static implicit operator CriteriaGroupBinder(IRFilterCriteriaGroup group) => group == null ? null : new CriteriaGroupBinder { Groups = { group } };

        public static implicit operator IRFilterCriteriaGroup(CriteriaGroupBinder binder) => binder?.Groups.FirstOrDefault();

        public void AddSupplementaryCriteria(IRFilterCriteriaGroup criteria)
        {
            if (criteria != null)
            {
                SupplementaryCriteria.Add(criteria);
            }
        }
    }
}
