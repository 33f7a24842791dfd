/*
 * Returns a download id and a job id, with a list of errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class DownloadResp
    {
        public string downloadId;
        public int jobId;
        public List<Error> errList;
    }
}
