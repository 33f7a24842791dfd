using com.pelvevel.biz.com.pelvevel.biz.CentralIndex;
using System;
using System.Collections.Concurrent;

namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    /// <summary>
    /// Content indexing for abstract data source type Virtual Machine (VMWare/Hyper-V) in Index based CI
    /// </summary>
    public class ContentIndexingVirtualMachine : ContentIndexingNoBackup
    {
        /// <summary>
        /// This constructor call the ContentIndexingNoBackup::ContentIndexingNoBackup() is parameterized constructor 
        /// </summary>
        /// <param name="subclientId"></param>
        public ContentIndexingVirtualMachine(int subclientId) : base(subclientId)
        {
            this.subclientId = subclientId;
        }

        public override string GetRelativePreviewPath(SearchTextReq req)
        {
            // Returns an empty string, so no preview path is recorded for virtual machines.
            return String.Empty;
        }

        /// <summary>
        /// Skip compress preview action for virtual machine subclient as preview can have html/pdf/screenshot pngs/docs
        /// </summary>
        /// <param name="req"> SearchTextReq </param>
        /// <returns> true </returns>
        protected override bool CompressPreview(SearchTextReq req)
        {
            return true;
        }

        /// <summary>
        /// Nothing is cleaned up for virtual machine items.
        /// </summary>
        public override void CleanUp(SearchTextReq req, bool isErroneous)
        {
        }


        public override string GetIndexingKey()
        {
            return "CONTENTID";
        }
    }
}
