// Stand-in for the management server's commands table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmCommand
    {
        public enum Columns
        {
            run_id,
            modified_time
        }
    }
}
