namespace AppMsg
{
    public class GetEntityHierarchyResponse
    {
    }
}
