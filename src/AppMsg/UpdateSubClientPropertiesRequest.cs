namespace AppMsg
{
    public class UpdateSubClientPropertiesRequest
    {
    }
}
