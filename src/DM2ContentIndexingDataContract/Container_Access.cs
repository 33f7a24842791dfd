namespace DM2ContentIndexingDataContract
{
    public enum Container_Access
    {
    }
}
