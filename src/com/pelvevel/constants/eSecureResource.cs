namespace com.pelvevel.constants
{
    /// <summary>
    /// Entity types of secured resources, as security associations record them.
    /// </summary>
    public enum eSecureResource
    {
        eResponseHandler = 1,
        eEntityCVApp = 2
    }
}
