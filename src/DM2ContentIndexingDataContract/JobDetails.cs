namespace DM2ContentIndexingDataContract
{
    public class JobDetails
    {

    }
}
