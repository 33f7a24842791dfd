/*
 * Kinds of export run, numbered 0 to 4 from a plain export to stream.
 */
namespace Pelvevel.InfoRetrieval
{
    public enum ExportType
    {
        Export = 0,
        Paging = 1,
        Statistics = 2,
        TopSearchDocs = 3,
        stream = 4
    }
}
