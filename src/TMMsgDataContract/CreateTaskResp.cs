using System;
using System.Collections.Generic;

namespace TMMsgDataContract
{
    public class CreateTaskResp
    {
    }
}
