using System;
using System.Collections.Generic;

namespace JobManagerDataContract
{
    public class JobListRequest
    {
    }
}
