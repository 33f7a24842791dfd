namespace DM2ContentIndexingMsg
{
    public enum IRBooleanOperator
    {
        // Unset is OR: the code leaves it unset on lists any of which may match (CONTENTID, CV_TURBO_GUID, REPORT_GUID).
        // The names it sets for one operator are one value (ConvertIROperatorToQueryOperator reads OR, AND, NOT).
        OR,
        or = OR,
        BOOLEAN_OP_OR = OR,
        IR_OR = OR,
        IRBOOLEAN_OPERATOR_OR = OR,
        IR_BOOLEAN_OPERATOR_OR = OR,
        OP_OR = OR,
        AND,
        and = AND,
        eAND = AND,
        IR_AND = AND,
        IRBOOLEAN_AND = AND,
        IRBooleanOperatorAND = AND,
        IROP_AND = AND,
        logAND = AND,
        OP_AND = AND,
        OP_BOOL_AND = AND,
        NOT,
        BOOLEAN_OP_NOT = NOT,
        OP_BOOL_NOT = NOT,
        ANDNOT,
        EQ,
        GT,
        NULL,
        ORNOT,
        IROP_NONE,
        NONE
    }
}
