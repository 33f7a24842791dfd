namespace DM2ContentIndexingDataContract
{
    public enum eGroupingField
    {
    }
}
