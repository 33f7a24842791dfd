namespace AppMsg
{
    public class SecurityAssociationForEntityList
    {
    }
}
