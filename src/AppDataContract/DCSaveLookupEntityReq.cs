using System;
using System.Collections.Generic;

namespace AppDataContract
{
    public class DCSaveLookupEntityReq
    {
    }
}
