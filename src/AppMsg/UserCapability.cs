namespace AppMsg
{
    public class UserCapability
    {
    }
}
