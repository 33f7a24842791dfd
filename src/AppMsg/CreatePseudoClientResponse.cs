namespace AppMsg
{
    public class CreatePseudoClientResponse
    {
    }
}
