namespace AppMsg
{
    public class SendEmailReq
    {
    }
}
