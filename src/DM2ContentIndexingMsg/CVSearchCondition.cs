/*
 * A condition tree: each node joins its field filters and child conditions with conditionOP.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchCondition
    {
        public IRBooleanOperator conditionOP;
        public List<CVSearchCondition> conditions;
        public List<FieldValue> filters;
    }
}
