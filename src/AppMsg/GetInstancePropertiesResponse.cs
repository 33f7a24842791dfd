namespace AppMsg
{
    public class GetInstancePropertiesResponse
    {
    }
}
