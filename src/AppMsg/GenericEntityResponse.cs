namespace AppMsg
{
    public class GenericEntityResponse
    {
    }
}
