namespace DM2ContentIndexingMsg
{
    public enum IRBooleanOperator
    {
        AND,
        ANDNOT,
        EQ,
        GT,
        IRBooleanOperatorAND,
        NOT,
        NULL,
        OR,
        ORNOT,
        eAND
    }
}
