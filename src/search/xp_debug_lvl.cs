/*
 * Three levels with explicit values 1, 5 and 10, declared out of numeric order.
 */
namespace com.pelvevel.biz.search
{
    public enum xp_debug_lvl
    {
        EDL_10_Very_Detail = 10,
        EDL_1_Brief = 1,
        EDL_5_Mid_Level = 5
    }
}
