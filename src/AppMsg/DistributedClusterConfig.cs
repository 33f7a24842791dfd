namespace AppMsg
{
    public class DistributedClusterConfig
    {
    }
}
