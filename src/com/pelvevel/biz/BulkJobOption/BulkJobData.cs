/*
 * Serializable record of a bulk job's id, its last start time in UTC, the last offset reached and
 * the total inserted count.
 */
using System;

namespace com.pelvevel.biz.com.pelvevel.biz.BulkJobOption
{
    [Serializable]
    public class BulkJobData
    {
        public int JobId { get; set; }
        public DateTime LastStartUtc { get; set; }
        public int LastOffset { get; set; }
        public int totalInserted { get; set; }
    }
}
