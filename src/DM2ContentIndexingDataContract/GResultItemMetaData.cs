namespace DM2ContentIndexingDataContract
{
    public class GResultItemMetaData
    {

    }
}
