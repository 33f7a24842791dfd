namespace TMMsgMsg
{
    public class UserMailBoxInfo
    {

    }
}
