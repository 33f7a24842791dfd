namespace AppMsg
{
    public class GetUserGroupPropertiesRequest
    {
    }
}
