using System;
using System.Collections.Generic;

namespace WebReportMsg
{
    public class EDiscoveryDeleteItemResp
    {
    }
}
