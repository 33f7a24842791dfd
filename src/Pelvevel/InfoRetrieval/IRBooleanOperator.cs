/*
 * Names the operators that join filter values, fields and groups. The aliases share eight values,
 * so any spelling of AND behaves exactly like AND.
 */
namespace Pelvevel.InfoRetrieval
{
    public enum IRBooleanOperator
    {
        NONE = 0,
        IROP_NONE = NONE,
        NULL = NONE,
        AND = 1,
        and = AND,
        eAND = AND,
        logAND = AND,
        IR_AND = AND,
        IROP_AND = AND,
        OP_AND = AND,
        OP_BOOL_AND = AND,
        BOOLEAN_OP_AND = AND,
        IRBOOLEAN_AND = AND,
        IRBooleanOperatorAND = AND,
        OR = 2,
        or = OR,
        IR_OR = OR,
        OP_OR = OR,
        BOOLEAN_OP_OR = OR,
        BOOLEAN_SET_OP_OR = OR,
        IRBOOLEAN_OPERATOR_OR = OR,
        IR_BOOLEAN_OPERATOR_OR = OR,
        NOT = 3,
        OP_BOOL_NOT = NOT,
        BOOLEAN_OP_NOT = NOT,
        ANDNOT = 4,
        ORNOT = 5,
        /// <summary>
        /// SolrSearchResultsManager.Combine has no case for EQ, GT or NONE, so these join with AND.
        /// </summary>
        EQ = 6,
        GT = 7
    }
}
