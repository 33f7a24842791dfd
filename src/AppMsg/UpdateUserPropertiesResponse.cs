namespace AppMsg
{
    public class UpdateUserPropertiesResponse
    {
    }
}
