namespace AppMsg
{
    public class DeleteSubClientResponse
    {
    }
}
