namespace AppMsg
{
    public class SubClientContents
    {
    }
}
