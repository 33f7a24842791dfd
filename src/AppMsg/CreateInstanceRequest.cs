namespace AppMsg
{
    public class CreateInstanceRequest
    {
    }
}
