namespace DM2ContentIndexingDataContract
{
    public enum IRBooleanOperator
    {
        IR_BOOLEAN_OPERATOR_OR,
        AND,
        // The review-set search request sends its "and" under this name.
        OP_AND = AND
    }
}
