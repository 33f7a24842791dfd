namespace AppMsg
{
    public class CreateInstanceResponse
    {
    }
}
