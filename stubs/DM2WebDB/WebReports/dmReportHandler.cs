// Stand-in for the management server's web reports.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.WebReports
{
    public class dmReportHandler
    {
    }
}
