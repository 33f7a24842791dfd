/*
 * Plain data holder for a cloud id, a client id and TotalCvShardsCount.
 */
using DM2WebLib.Utils;

namespace com.pelvevel.biz.common
{
    public class DM2PreferredClientsInfo
    {
        public int CloudId { get; set; }
        public int ClientId { get; set; }
        public int TotalCvShardsCount { get; set; }
	}
}
