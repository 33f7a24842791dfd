using System.Collections.Generic;
using com.pelvevel.biz.sea;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// This class does not derive from EventArgs, unlike the other callback arguments here, so it
    /// cannot be used with EventHandler&lt;T&gt;.
    /// </summary>
    public class DeleteOneDriveFilesEventArgs
    {
        /// <summary>
        /// File path to deleted from CallBack
        /// </summary>
        public List<WorkflowFile> FileList { get; private set; }

        /// <summary>
        /// Set by the callback. It stays null if nothing handles the event.
        /// </summary>
        public List<WorkflowFile> RetList { get; set; }

        /// <summary>
        /// Event constructor.
        /// </summary>
        /// <param name="filelist"></param>
        public DeleteOneDriveFilesEventArgs(List<WorkflowFile> filelist)
        {
            FileList = filelist;
        }
    }
}
