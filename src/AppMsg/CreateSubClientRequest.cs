namespace AppMsg
{
    public class CreateSubClientRequest
    {
    }
}
