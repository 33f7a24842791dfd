namespace DM2ContentIndexingDataContract
{
    public class FacetInfo
    {

    }
}
