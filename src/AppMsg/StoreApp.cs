namespace AppMsg
{
    public class StoreApp
    {
    }
}
