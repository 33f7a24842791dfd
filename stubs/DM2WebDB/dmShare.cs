// Stand-in for the management server's shares table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmShare
    {
        public enum Columns
        {
            zFileName
        }
    }
}
