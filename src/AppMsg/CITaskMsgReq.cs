namespace AppMsg
{
    public class CITaskMsgReq
    {
    }
}
