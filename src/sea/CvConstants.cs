/*
 * The datasource type status values are distinct powers of two, so they can be combined as bit
 * flags; they are listed out of numeric order.
 */
namespace com.pelvevel.biz.sea
{
    public static class CvConstants
    {
        public enum DATASOURCETYPE_STATUS
        {
            USE_PARENT = 1,
            DBONLY = 2,
            DUMMY_CI = 4,
            IGNORE_COREPROV = 16,
            USE_ORIG_CORENAME = 64,
            USE_ANY_VALID_ENGINE = 32,
            ANY_USER = 8
        }
    }
}
