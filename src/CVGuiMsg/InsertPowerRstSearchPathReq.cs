using System;
using System.Collections.Generic;

namespace CVGuiMsg
{
    public class InsertPowerRstSearchPathReq
    {
    }
}
