namespace AppMsg
{
    public class UpdateSecurityAssociationRequest
    {
    }
}
