namespace DM2ContentIndexingDataContract
{
    public class GDownLoadItem
    {

    }
}
