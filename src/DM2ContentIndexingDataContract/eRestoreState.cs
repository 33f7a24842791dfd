namespace DM2ContentIndexingDataContract
{
    public enum eRestoreState
    {
    }
}
