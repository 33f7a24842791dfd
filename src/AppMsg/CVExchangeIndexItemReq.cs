namespace AppMsg
{
    public class CVExchangeIndexItemReq
    {
    }
}
