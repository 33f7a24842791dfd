namespace DM2ContentIndexingDataContract
{
    public class BrowseItem
    {

    }
}
