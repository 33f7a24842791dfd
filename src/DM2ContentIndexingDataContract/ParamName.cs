namespace DM2ContentIndexingDataContract
{
    public enum ParamName
    {
    }
}
