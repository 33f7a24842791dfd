namespace AppMsg
{
    public class NameValueMaps
    {
    }
}
