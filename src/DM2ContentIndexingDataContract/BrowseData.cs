namespace DM2ContentIndexingDataContract
{
    public class BrowseData
    {

    }
}
