namespace AppMsg
{
    public class SecurityAssociationForEntity
    {
    }
}
