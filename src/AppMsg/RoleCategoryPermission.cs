namespace AppMsg
{
    public class RoleCategoryPermission
    {
    }
}
