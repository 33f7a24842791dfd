namespace AppMsg
{
    public class AppGetExchangeMbxSubclientsResp
    {
    }
}
