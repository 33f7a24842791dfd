namespace AppMsg
{
    public enum AppCollectionVersion
    {
        AppCollectionVersion_V1,
        AppCollectionVersion_V2
    }
}
