using System;
using System.Collections.Generic;

namespace TMMsgMsg
{
    public class SetArchivingPropertiesRequest
    {
    }
}
