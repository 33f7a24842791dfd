// Stand-in for the management server's e-discovery tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbEdiscovery
    {
    }
}
