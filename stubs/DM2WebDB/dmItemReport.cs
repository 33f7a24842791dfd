// Stand-in for the management server's item reports.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmItemReport
    {
    }
}
