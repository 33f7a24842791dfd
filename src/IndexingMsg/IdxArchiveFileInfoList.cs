/*
 * Subclient id, a firstCall switch and the list of archive file info.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class IdxArchiveFileInfoList
    {
        public int subclientId;
        public bool firstCall;
        public List<IdxArchiveFileIndexInfo> archiveFileInfo;
    }
}
