namespace AppMsg
{
    public class StoreItemResp
    {
    }
}
