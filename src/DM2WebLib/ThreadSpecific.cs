using System;

namespace DM2WebLib
{
    /// <summary>What belongs to the calling thread: the job it works for (0 outside a job).</summary>
    public static class ThreadSpecific
    {
        [ThreadStatic]
        private static ulong jobId;

        public static ulong JobId
        {
            get { return jobId; }
            set { jobId = value; }
        }
    }
}
