namespace AppMsg
{
    public class GetSecurityAssociationRequest
    {
    }
}
