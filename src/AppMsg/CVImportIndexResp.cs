namespace AppMsg
{
    public class CVImportIndexResp
    {
    }
}
