using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GEMailResult
    {
    }
}
