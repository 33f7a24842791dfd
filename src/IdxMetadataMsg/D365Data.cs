using System;
using System.Collections.Generic;

namespace IdxMetadataMsg
{
    public class D365Data
    {
    }
}
