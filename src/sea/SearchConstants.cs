/*
 * Declares search enums: capability codes, download crawler types and query form connectors.
 */
namespace com.pelvevel.biz.sea
{
    #region enums

    /// <summary>
    /// Values are explicit: VIEW to EXECUTE run 201 to 204, USER_MANAGEMENT is 107 and NONE is 0.
    /// </summary>
    public enum DCubeCapability
    {
        NONE = 0,
        VIEW = 201,
        EDIT = 202,
        DELETE = 203,
        EXECUTE = 204,
        USER_MANAGEMENT = 107
    };
    public enum DCubeDownloadCrawlerType
    {
        None=0,
        File
    }
    
    public enum EdiscoverQueryFormType
    {
        FilterOR,
        FilterAND,
        FilterNOT,
        Connect
    };
    #endregion
}
