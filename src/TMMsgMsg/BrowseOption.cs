namespace TMMsgMsg
{
    public class BrowseOption
    {

    }
}
