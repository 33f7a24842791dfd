namespace AppMsg
{
    public class CVCentralIndexItem
    {
    }
}
