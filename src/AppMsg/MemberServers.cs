namespace AppMsg
{
    public class MemberServers
    {
    }
}
