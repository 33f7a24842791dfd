namespace AppMsg
{
    public class GetSecurityAssociationResponse
    {
    }
}
