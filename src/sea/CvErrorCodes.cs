/*
 * Three command error codes, numbered 1 to 3 in declared order.
 */
namespace com.pelvevel.biz.sea
{
    public static class CvErrorCodes
    {
        public const int CSSCMD_CREATETASK_ERROR = 1;
        public const int CSSCMD_CANNOT_FORM_SOURCE_ERROR = 2;
        public const int CSSCMD_PERFJOBOP_ERROR = 3;
    }
}
