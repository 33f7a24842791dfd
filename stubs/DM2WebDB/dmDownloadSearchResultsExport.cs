// Stand-in for the management server's search-results export downloads.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmDownloadSearchResultsExport
    {
    }
}
