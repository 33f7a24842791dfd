namespace AppMsg
{
    /// <summary>
    /// Item count and item size, both held as strings.
    /// </summary>
    public class CaseManagerMetrics
    {
        public string numberOfItems;
        public string sizeOfItems;
    }
}
