namespace AppMsg
{
    public class IndexBasedCIResp
    {
    }
}
