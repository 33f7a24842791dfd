namespace AppMsg
{
    public class SearchAndUpdateReq
    {
    }
}
