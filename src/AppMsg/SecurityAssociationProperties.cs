namespace AppMsg
{
    public class SecurityAssociationProperties
    {
    }
}
