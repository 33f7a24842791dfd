namespace AppMsg
{
    public class CreateUserRequest
    {
    }
}
