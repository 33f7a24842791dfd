namespace TMMsgMsg
{
    public class ModifyTaskReq
    {

    }
}
