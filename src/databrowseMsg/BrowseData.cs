namespace databrowseMsg
{
    public class BrowseData
    {

    }
}
