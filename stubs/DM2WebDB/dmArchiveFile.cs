// Stand-in for the management server's archive files table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmArchiveFile
    {
        public enum Columns
        {
            AppId,
            CloudId,
            ArcFileId
        }
    }
}
