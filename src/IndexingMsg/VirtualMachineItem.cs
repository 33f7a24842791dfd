namespace IndexingMsg
{
    public class VirtualMachineItem
    {

    }
}
