namespace AppMsg
{
    public class CVCentralIndexItemReq
    {
    }
}
