namespace AppMsg
{
    public class NameValueMap
    {
    }
}
