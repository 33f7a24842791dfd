namespace DM2ContentIndexingDataContract
{
    public class GEMailResult
    {

    }
}
