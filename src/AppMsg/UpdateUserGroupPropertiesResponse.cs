namespace AppMsg
{
    public class UpdateUserGroupPropertiesResponse
    {
    }
}
