namespace TMMsgMsg
{
    public class RestoreDestination
    {

    }
}
