// Stand-in for the management server's restore bins table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmRestoreBin : dmContainer
    {
        public static dmRestoreBin instance()
        {
            return new dmRestoreBin();
        }
    }
}
