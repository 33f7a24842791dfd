namespace AppMsg
{
    public class GetAllToolsResp
    {
    }
}
