namespace IdaMsg
{
    public enum ExchangeRetentionType
    {
    }
}
