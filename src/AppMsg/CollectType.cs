namespace AppMsg
{
    /// <summary>
    /// Collection kinds numbered by position from 0, Type1 first and CloudPaas at 11.
    /// </summary>
    public enum CollectType
    {
        Type1,
        Type2,
        Type3,
        VM,
        OneDrive,
        SharePoint,
        CLOUD_STORAGE_SHAREPOINT,
        Teams,
        TEAMS_ACTION_LOG,
        AzureAd,
        Dynamic365,
        CloudPaas
    }
}
