namespace AppMsg
{
    public class GetEntityHierarchyRequest
    {
    }
}
