namespace AppMsg
{
    public class CVCentralIndexItemResp
    {
    }
}
