/*
 * Numbers capabilities explicitly from CV_VIEW = 0 to DP_OUT_OF_BAND_RESTORE_SUBCLIENT = 6.
 */
namespace CvEntitiesMsg
{
    public enum Capabilities
    {
        CV_VIEW = 0,
        CV_EDIT = 1,
        GENERIC_VIEW = 2,
        GENERIC_BROWSE = 3,
        SHARE = 4,
        DP_RESTORE_TO_CLIENT_PROXY = 5,
        DP_OUT_OF_BAND_RESTORE_SUBCLIENT = 6
    }
}
