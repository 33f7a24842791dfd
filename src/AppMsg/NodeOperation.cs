namespace AppMsg
{
    public class NodeOperation
    {
    }
}
