namespace AppMsg
{
    public class StorageDevice
    {
    }
}
