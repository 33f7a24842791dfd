namespace AppMsg
{
    public class AdvancedIndexingPreProcessResponseEx
    {
    }
}
