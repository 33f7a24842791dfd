namespace AppMsg
{
    public class UpdateUserGroupPropertiesRequest
    {
    }
}
