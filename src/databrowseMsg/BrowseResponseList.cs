using System;
using System.Collections.Generic;

namespace databrowseMsg
{
    public class BrowseResponseList
    {
    }
}
