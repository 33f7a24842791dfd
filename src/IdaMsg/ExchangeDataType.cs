namespace IdaMsg
{
    public enum ExchangeDataType
    {
        CV_EXCH_MAILBOX = 1,
        CV_EXCH_FOLDER = 2,
        CV_EXCH_EMAIL = 3
    }
}
