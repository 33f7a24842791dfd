namespace com.pelvevel.biz.Ediscovery
{
    public partial class CvRedaction
    {
        public CvRedaction()
        {
        }

        /// <summary>
        /// Told the file a finished export download produced, before Process redacts its items
        /// (which it reads from the download's result set).
        /// </summary>
        public void ReceivedExtractedResultEntryFilename(string filePath)
        {
            logger.DebugLvl("CvRedaction::ReceivedExtractedResultEntryFilename", 10, $"Export file [{filePath}] received for user [{UserID}], redaction on [{RedactionON}]");
        }
    }
}
