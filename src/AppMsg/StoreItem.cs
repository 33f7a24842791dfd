namespace AppMsg
{
    public class StoreItem
    {
    }
}
