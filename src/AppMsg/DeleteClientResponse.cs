namespace AppMsg
{
    public class DeleteClientResponse
    {
    }
}
