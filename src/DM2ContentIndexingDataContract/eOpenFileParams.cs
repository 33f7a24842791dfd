namespace DM2ContentIndexingDataContract
{
    public enum eOpenFileParams
    {
    }
}
