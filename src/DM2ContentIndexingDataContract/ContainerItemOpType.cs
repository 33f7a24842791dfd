namespace DM2ContentIndexingDataContract
{
    public enum ContainerItemOpType
    {
    }
}
