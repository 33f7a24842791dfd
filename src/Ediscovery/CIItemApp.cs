/*
 * Item state values; the official record state is the only member.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum CIItemApp
    {
        CIITEMSTATE_FP_OFFICIAL_RECORD
    }
}
