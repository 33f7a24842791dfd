namespace AppMsg
{
    public class ContentEntityList
    {
    }
}
