namespace AppMsg
{
    public class CITaskMsgResp
    {
    }
}
