/*
 * Requests index reparation by job id, int reparation type, recovery point and subclient infos.
 */
using System.Collections.Generic;

namespace AppMsg
{
    public class ExchangeIdxReparationReq
    {
        public long jobId;
        public bool isjobIdSet;
        public int reparationType;
        public RecoveryPoint recoveryPoint;
        public List<ExchSubclientInfo> scInfo;
        /// <summary>
        /// Computed: true whenever recoveryPoint is non-null.
        /// </summary>
        public bool isrecoveryPointSet
        {
            get { return recoveryPoint != null; }
        }
    }
}
