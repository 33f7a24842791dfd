// Stand-in for the management server's XML interface: requests by message id, answered from the stand-in's tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.CommServ
{
    public class XMLHandler
    {
    }
}
