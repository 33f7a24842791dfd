namespace IdaMsg
{
    public enum CMDefinitionOpType
    {
    }
}
