namespace DM2ContentIndexingDataContract
{
    public enum ContainerType
    {
    }
}
