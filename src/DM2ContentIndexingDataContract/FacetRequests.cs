namespace DM2ContentIndexingDataContract
{
    public class FacetRequests
    {

    }
}
