namespace AppMsg
{
    public class CreateSubClientResponse
    {
    }
}
