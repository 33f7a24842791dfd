using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// A group of field criteria: the values of each field, how the fields join (intra-group operator)
    /// and auxiliary groups joined to it by the aux operators.
    /// </summary>
    public class IRFilterCriteriaGroup
    {
        public string ID;
        public string GroupingName;
        public IRBooleanOperator IntraGroupBooleanOperator = IRBooleanOperator.AND;
        public IRBooleanOperator AuxSetBooleanOperator = IRBooleanOperator.AND;
        public IRBooleanOperator AuxBindingBooleanOperator = IRBooleanOperator.AND;
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<string, ValueOperatorSet> FieldValueMap = new Dictionary<string, ValueOperatorSet>();
        public List<IRFilterCriteriaGroup> AuxCriteria = new List<IRFilterCriteriaGroup>();

        public IRFilterCriteriaGroup() { }

        public IRFilterCriteriaGroup(string groupName)
        {
            GroupingName = groupName;
        }

        /// <summary>
        /// A group holding the given group as its only aux criterion, under the same name.
        /// </summary>
        public IRFilterCriteriaGroup(IRFilterCriteriaGroup inner) : this(inner.GroupingName)
        {
            AddAuxCriteria(inner);
        }

        public void AddAuxCriteria(IRFilterCriteriaGroup criteria)
        {
            if (criteria != null)
            {
                AuxCriteria.Add(criteria);
            }
        }

        public void AddAuxCriteria(IEnumerable<IRFilterCriteriaGroup> criteria)
        {
            foreach (IRFilterCriteriaGroup each in criteria)
            {
                AddAuxCriteria(each);
            }
        }
    }
}
