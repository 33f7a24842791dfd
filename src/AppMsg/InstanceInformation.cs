namespace AppMsg
{
    public class InstanceInformation
    {
    }
}
