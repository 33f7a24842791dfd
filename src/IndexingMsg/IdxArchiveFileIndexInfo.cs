using System;
using System.Collections.Generic;

namespace IndexingMsg
{
    public class IdxArchiveFileIndexInfo
    {
    }
}
