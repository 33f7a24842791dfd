namespace AppMsg
{
    public class ExchSubclientInfo
    {
    }
}
