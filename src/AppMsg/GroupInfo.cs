namespace AppMsg
{
    public class GroupInfo
    {
    }
}
