namespace AppMsg
{
    public class DistributedClusterInstance
    {
    }
}
