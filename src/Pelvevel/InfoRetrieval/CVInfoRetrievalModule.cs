using System;
using System.Diagnostics;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// The information-retrieval module's trace of the searches it runs.
    /// </summary>
    public static class CVInfoRetrievalModule
    {
        public static readonly SearchRecorder Recorder = new SearchRecorder();

        public class SearchRecorder
        {
            private string instance;
            private string module;
            private bool enabled;

            public void Initialize(string instance, string module, bool enabled)
            {
                this.instance = instance;
                this.module = module;
                this.enabled = enabled;
            }

            /// <summary>
            /// Writes one line to the trace listeners while recording is on.
            /// </summary>
            public void Record(string format, params object[] args)
            {
                if (enabled)
                {
                    Trace.WriteLine(String.Format("{0} [{1}] {2}", instance, module, String.Format(format, args)));
                }
            }
        }
    }
}
