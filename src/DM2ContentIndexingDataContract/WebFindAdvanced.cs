namespace DM2ContentIndexingDataContract
{
    public class WebFindAdvanced
    {

    }
}
