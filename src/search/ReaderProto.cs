/*
 * Nests ExBS_TraceLvl with explicit levels 1, 2 and 5; 0 names none of them.
 */
namespace com.pelvevel.biz.search
{
    public static class ReaderProto
    {
        public enum ExBS_TraceLvl
        {
            DebugLvl1 = 1,
            DebugLvl2 = 2,
            DebugLvl5 = 5
        }
    }
}
