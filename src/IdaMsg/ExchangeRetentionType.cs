/*
 * Five retention kinds explicitly numbered 0 to 4, so reordering them keeps their values.
 */
namespace IdaMsg
{
    public enum ExchangeRetentionType
    {
        CV_EXCH_RETENTION = 0,
        CV_EXCH_DELETION = 1,
        DELIVERY_TIME = 2,
        EXPIRED_TIME = 3,
        MESSAGE_TAG = 4
    }
}
