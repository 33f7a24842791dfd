namespace AppMsg
{
    public class RegistryKeyInfo
    {
    }
}
