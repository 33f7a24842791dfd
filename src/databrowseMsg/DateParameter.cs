/*
 * Date facet bucket: whether selected, plus its start and end Unix dates.
 */
namespace databrowseMsg
{
    public class DateParameter
    {
        public bool selected;
        public long startUnixDate, endUnixDate;
    }
}
