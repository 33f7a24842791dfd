namespace AppMsg
{
    public class CloudAppsBrowseProperties
    {
    }
}
