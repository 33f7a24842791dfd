namespace DM2ContentIndexingDataContract
{
    public class GroupItemsResp
    {

    }
}
