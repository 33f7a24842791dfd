/*
 * Summarizes a legal hold: creator and a long create time, description, counts of contents and
 * failed contents, size and last append time as strings, retention values, accessible groups, and
 * errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class LHSummaryResp
    {
        public string accessibleGroups;
        public int contents;
        public long createTime;
        public string createdBy;
        public string defaultRetention;
        public List<Error> errList;
        public string extendedRetention;
        public int failedContents;
        public string lastAppendTime;
        public string legalHoldDesc;
        public string retentionPolicy;
        public string size;
    }
}
