// Stand-in for the management server's jobs table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmJob
    {
        public enum Columns
        {
            JobEndTime
        }
    }
}
