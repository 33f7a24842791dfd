namespace AppMsg
{
    public class StoreAppReq
    {
    }
}
