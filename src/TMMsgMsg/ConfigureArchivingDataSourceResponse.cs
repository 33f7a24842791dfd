namespace TMMsgMsg
{
    public class ConfigureArchivingDataSourceResponse
    {

    }
}
