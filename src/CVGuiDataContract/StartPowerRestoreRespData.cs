/*
 * Pairs a commcell number with the id of the job started there.
 */
namespace CVGuiDataContract
{
    public class StartPowerRestoreRespData
    {
        public int commCellNo;
        public int jobId;
    }
}
