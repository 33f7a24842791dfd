namespace AppMsg
{
    public class InventoryResponse
    {
    }
}
