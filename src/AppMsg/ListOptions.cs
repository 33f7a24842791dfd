namespace AppMsg
{
    public class ListOptions
    {
    }
}
