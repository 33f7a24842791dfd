namespace AppMsg
{
    public class AppGetExchangeMbxSubclientsReq
    {
    }
}
