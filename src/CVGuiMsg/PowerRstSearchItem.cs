namespace CVGuiMsg
{
    public class PowerRstSearchItem
    {
        public uint ccNumber;
        public int appType, appId, ccId, searchPathId, archiveFileId;
        public long archiveFileOffset;
        public string fileName, turboguid, exchLinkName, documentId;
    }
}
