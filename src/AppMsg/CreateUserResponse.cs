namespace AppMsg
{
    public class CreateUserResponse
    {
    }
}
