/*
 * Declares two modes valued 0 and 1; the cloud mode is the default.
 */
namespace com.pelvevel.biz.sea
{
    public enum enumFSE2_ARCH
    {
        eFSE2_ARCH_CLOUD_MODE,
        eFSE2_ARCH_ON_PREMISE_MODE
    }
}
