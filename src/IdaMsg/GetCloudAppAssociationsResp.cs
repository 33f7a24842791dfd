using System;
using System.Collections.Generic;

namespace IdaMsg
{
    public class GetCloudAppAssociationsResp
    {
    }
}
