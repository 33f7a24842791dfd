namespace DM2ContentIndexingDataContract
{
    public enum IRBooleanOperator
    {
        IR_BOOLEAN_OPERATOR_OR,
        AND
    }
}
