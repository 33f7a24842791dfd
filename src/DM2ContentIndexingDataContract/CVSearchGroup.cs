namespace DM2ContentIndexingDataContract
{
    public class CVSearchGroup
    {

    }
}
