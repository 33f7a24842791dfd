namespace AppMsg
{
    public class MachineBrowseItem
    {
    }
}
