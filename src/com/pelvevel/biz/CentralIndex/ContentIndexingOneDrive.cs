/*
 * Uses the same pipeline as ContentIndexingNoBackup; the only difference is that the constructor
 * replaces the base's action-log parser with OneDriveLiveDataActionLogParser.
 */
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public class ContentIndexingOneDrive : ContentIndexingNoBackup
    {
        public ContentIndexingOneDrive(int subclientId) : base(subclientId)
        {
            this.actionLogParser = new OneDriveLiveDataActionLogParser(subclientId);
        }
    }
}
