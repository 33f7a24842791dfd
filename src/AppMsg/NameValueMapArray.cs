namespace AppMsg
{
    public class NameValueMapArray
    {
    }
}
