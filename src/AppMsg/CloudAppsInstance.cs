namespace AppMsg
{
    public class CloudAppsInstance
    {
    }
}
