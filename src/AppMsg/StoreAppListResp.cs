namespace AppMsg
{
    public class StoreAppListResp
    {
    }
}
