namespace DM2ContentIndexingDataContract
{
    public class WebFindMailsOption
    {

    }
}
