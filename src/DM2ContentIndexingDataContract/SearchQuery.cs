namespace DM2ContentIndexingDataContract
{
    public class SearchQuery
    {

    }
}
