/*
 * Carries one commcell's number, download id, search id, restore app type and a flag for whether
 * all items were restored.
 */
namespace CVGuiDataContract
{
    public class InsertPowerRstCommCellInfo
    {
        public bool allItemRestored;
        public int commcellNo;
        public string downLoadId;
        public RestoreAppType restoreAppType;
        public int searchId;
    }
}
