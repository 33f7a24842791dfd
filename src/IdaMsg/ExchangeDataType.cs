/*
 * Three Exchange data levels numbered 0 to 2, with 0 as the default.
 */
namespace IdaMsg
{
    public enum ExchangeDataType
    {
        CV_EXCH_MAILBOX = 0,
        CV_EXCH_FOLDER = 1,
        CV_EXCH_EMAIL = 2
    }
}
