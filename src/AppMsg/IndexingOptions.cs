namespace AppMsg
{
    public class IndexingOptions
    {
    }
}
