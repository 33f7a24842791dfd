namespace DM2ContentIndexingDataContract
{
    public enum ContainerType
    {
        CT_CASE
    }
}
