namespace AppMsg
{
    public class ExtendedSubClientFilter
    {
    }
}
