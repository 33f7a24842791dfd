/*
 * Maps a source field to the destination field its values are copied into.
 */
namespace CVInfoRetrievalService.DataContract
{
    public class SolrCopyField
    {
        public string DestField;
        public string SourceField;
    }
}
