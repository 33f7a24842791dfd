using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Values of one field with their type and the operator that joins them.
    /// </summary>
    public class ValueOperatorSet
    {
        public ValueType Type;
        public IRBooleanOperator ValueOperator;
        public List<string> Values = new List<string>();

        public void AddValues(IEnumerable<string> values)
        {
            if (values != null)
            {
                Values.AddRange(values);
            }
        }
    }
}
