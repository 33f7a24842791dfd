using System;
using System.Collections.Generic;

namespace CommonMsg
{
    public class VSVendor
    {
    }
}
