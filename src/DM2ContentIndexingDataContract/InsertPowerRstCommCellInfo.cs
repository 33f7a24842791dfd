namespace DM2ContentIndexingDataContract
{
    public class InsertPowerRstCommCellInfo
    {
        public bool allItemRestored;
        public int commcellNo;
        public string downLoadId;
        public CVGuiDataContract.RestoreAppType restoreAppType;
        public long searchId;
    }
}
