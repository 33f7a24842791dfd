namespace AppMsg
{
    public class GenericResp
    {
    }
}
