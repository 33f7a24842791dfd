/*
 * Range facet bucket: whether selected, plus its numeric start and end.
 */
namespace databrowseMsg
{
    public class RangeParameter
    {
        public bool selected;
        public long start, end;
    }
}
