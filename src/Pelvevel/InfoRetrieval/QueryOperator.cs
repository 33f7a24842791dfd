namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// How BuildQuery joins its terms; the spellings the callers use name the same few operators.
    /// </summary>
    public enum QueryOperator
    {
        None = 0,
        NONE = None,
        DEFAULT = None,
        AND = 1,
        And = AND,
        OP_AND = AND,
        OP_BOOL_AND = AND,
        OpAnd = AND,
        IdxAnd = AND,
        QUERY_OPERATOR_AND = AND,
        ValueIsAND = AND,
        OR = 2,
        Or = OR,
        OP_OR = OR,
        OP_BOOL_OR = OR,
        OpOr = OR,
        IdxOr = OR,
        QUERY_OPERATOR_OR = OR,
        ValueIsOR = OR,
        IN = OR,
        IN_CLAUSE = OR,
        NOT = 3,
        Not = NOT,
        OP_BOOL_NOT = NOT,
        ValueIsNOT = NOT,
        AND_NOT = 4,
        EQ = 5,
        Equal = EQ,
        EQUALS = EQ,
        OpEquals = EQ,
        IS_INTERSECT = 6
    }
}
