namespace AppMsg
{
    public class RoleBasedInfo
    {
    }
}
