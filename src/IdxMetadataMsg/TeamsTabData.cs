/*
 * Tab canvas id and tab type, each with an is...Set bool.
 */
namespace IdxMetadataMsg
{
    public class TeamsTabData
    {
        public bool iscanvasIdSet, istabTypeSet;
        public string canvasId, tabType;
    }
}
