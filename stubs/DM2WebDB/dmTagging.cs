// Stand-in for the management server's tagging; its licence is never valid here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmTagging
    {
    }
}
