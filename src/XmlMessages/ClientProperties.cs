using System;
using System.Collections.Generic;

namespace XmlMessages
{
    public class ClientProperties
    {
    }
}
