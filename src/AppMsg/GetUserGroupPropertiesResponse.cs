namespace AppMsg
{
    public class GetUserGroupPropertiesResponse
    {
    }
}
