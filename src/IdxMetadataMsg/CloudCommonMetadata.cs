using System;
using System.Collections.Generic;

namespace IdxMetadataMsg
{
    public class CloudCommonMetadata
    {
    }
}
