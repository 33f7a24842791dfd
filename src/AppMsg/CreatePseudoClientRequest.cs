namespace AppMsg
{
    public class CreatePseudoClientRequest
    {
    }
}
