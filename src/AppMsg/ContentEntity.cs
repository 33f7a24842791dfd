namespace AppMsg
{
    public class ContentEntity
    {
    }
}
