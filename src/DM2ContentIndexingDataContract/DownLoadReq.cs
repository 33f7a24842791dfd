namespace DM2ContentIndexingDataContract
{
    public class DownLoadReq
    {
        public Container container;
        public string downLoadDesc;
        public eGroupingField grouping;
        public InsertPowerRstSearchPathReq insertPoerRstReq;
        public int restoreType;
    }
}
