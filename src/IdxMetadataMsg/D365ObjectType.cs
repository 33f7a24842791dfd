namespace IdxMetadataMsg
{
    public enum D365ObjectType
    {
        NoType = 0,
        Instance = 1,
        Entity = 2,
        Field = 3,
        ServiceMangement = 4
    }
}
