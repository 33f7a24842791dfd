namespace AppMsg
{
    public class UserInfo
    {
    }
}
