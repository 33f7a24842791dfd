// Stand-in for the management server's data-source routes table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbDataSourceRoutesHandler
    {
    }
}
