namespace DM2ContentIndexingDataContract
{
    public enum eRestoreState
    {
        ERSTATUS_COPIED,
        ERSTCOMPLETED_OK
    }
}
