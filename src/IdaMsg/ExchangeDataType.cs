namespace IdaMsg
{
    public enum ExchangeDataType
    {
    }
}
