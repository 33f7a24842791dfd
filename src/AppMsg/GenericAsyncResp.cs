namespace AppMsg
{
    public class GenericAsyncResp
    {
    }
}
