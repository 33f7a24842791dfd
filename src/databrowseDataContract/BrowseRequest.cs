using System;
using System.Collections.Generic;

namespace databrowseDataContract
{
    public class BrowseRequest
    {
    }
}
