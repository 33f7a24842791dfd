// Stand-in for the native recall interface's parameters of a recall URL (Pelvevel.Messaging.RecallService).
namespace Pelvevel.Messaging.RecallService
{
    public class RecallParameter
    {
        public int CommCellNumber { get; set; }

        public long AFileNumber { get; set; }

        public long AFileOffset { get; set; }

        public string FileGuid { get; set; }

        public string ItemName { get; set; }

        public string OriginalPath { get; set; }

        public long ItemKey { get; set; }

        public int AppId { get; set; }
    }
}
