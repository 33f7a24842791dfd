// Stand-in for the management server's search-engine templates table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB.sea
{
    public class dbSETemplateHandler
    {
    }
}
