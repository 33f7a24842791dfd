/*
 * Policy types; three names share 0 and two share 99.
 */
namespace TMMsgMsg
{
    public enum PolicyType
    {
        DATA_PROTECTION = 0,
        SDT_DATAPROTECTION_POLICY = 0,
        Tm_Data = 0,
        POLICY_TYPE_UNKNOWN = 99,
        UNKNOWN_POLICY = 99
    }
}
