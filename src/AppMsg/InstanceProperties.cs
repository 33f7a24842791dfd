namespace AppMsg
{
    public class InstanceProperties
    {
        public CloudAppsInstance cloudAppsInstance;
    }
}
