namespace AppMsg
{
    public class UMDSProvider
    {
    }
}
