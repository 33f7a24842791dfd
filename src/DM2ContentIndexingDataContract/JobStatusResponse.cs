/*
 * Returns job details, messages and errors, with the record count taken before paging.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class JobStatusResponse
    {
        public List<Error> errList;
        public List<JobDetails> jobStatusList;
        public List<string> messages;
        public int totalRecordsWithoutPaging;
    }
}
