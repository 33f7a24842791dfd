using System;
using System.Collections.Generic;

namespace EVGuiMsg
{
    public class Header
    {
    }
}
