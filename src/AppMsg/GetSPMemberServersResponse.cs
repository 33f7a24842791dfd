namespace AppMsg
{
    public class GetSPMemberServersResponse
    {
    }
}
