namespace AppMsg
{
    public class AdvancedIndexingPreProcessRequestEx
    {
    }
}
