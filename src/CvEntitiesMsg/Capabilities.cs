namespace CvEntitiesMsg
{
    public enum Capabilities
    {
        CV_VIEW = 1,
        CV_EDIT = 2,
        GENERIC_VIEW = 3,
        GENERIC_BROWSE = 4,
        SHARE = 5,
        DP_RESTORE_TO_CLIENT_PROXY = 6,
        DP_OUT_OF_BAND_RESTORE_SUBCLIENT = 7
    }
}
