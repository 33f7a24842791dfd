/*
 * Exchange restore options: target mailbox, disk file path, restore-all-matching flag, plus choice
 * and drive.
 */
namespace TMMsgMsg
{
    public class ExchangeRstOption
    {
        public string targetMailBox, diskFilePath;
        public bool restoreAllMatching;
        public ExchangeRestoreChoice exchangeRestoreChoice;
        public ExchangeRestoreDrive exchangeRestoreDrive;
    }
}
