using System;
using System.Collections.Generic;

namespace ApiMsg
{
    public class EdgeActivity
    {
    }
}
