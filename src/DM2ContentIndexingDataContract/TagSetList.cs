namespace DM2ContentIndexingDataContract
{
    public class TagSetList
    {

    }
}
