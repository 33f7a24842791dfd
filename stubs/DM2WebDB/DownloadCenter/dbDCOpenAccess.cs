// Stand-in for the management server's download-center open access.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.DownloadCenter
{
    public class dbDCOpenAccess
    {
    }
}
