namespace databrowseMsg
{
    public class GroupItem
    {
    }
}
