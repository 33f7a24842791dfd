namespace AppMsg
{
    public class KeyInfoList
    {
    }
}
