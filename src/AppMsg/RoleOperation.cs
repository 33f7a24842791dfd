namespace AppMsg
{
    public class RoleOperation
    {
    }
}
