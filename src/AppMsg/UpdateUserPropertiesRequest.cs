namespace AppMsg
{
    public class UpdateUserPropertiesRequest
    {
    }
}
