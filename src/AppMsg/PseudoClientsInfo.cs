namespace AppMsg
{
    public class PseudoClientsInfo
    {
    }
}
