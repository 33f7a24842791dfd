/*
 * Holds app, client and commcell ids, a converted file name and an integer size in KB.
 */
namespace DM2ContentIndexingMsg
{
    public class DMItemInfo
    {
        public int appId;
        public int appType;
        public int clientId;
        public int commcellId;
        public string fileNameConv;
        public int sizeKB;
    }
}
