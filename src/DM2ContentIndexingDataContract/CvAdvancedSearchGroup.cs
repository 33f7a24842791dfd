namespace DM2ContentIndexingDataContract
{
    public class CvAdvancedSearchGroup
    {

    }
}
