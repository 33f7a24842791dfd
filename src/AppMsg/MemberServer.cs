namespace AppMsg
{
    public class MemberServer
    {
    }
}
