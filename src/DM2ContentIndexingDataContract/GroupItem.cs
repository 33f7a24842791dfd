namespace DM2ContentIndexingDataContract
{
    public class GroupItem
    {

    }
}
