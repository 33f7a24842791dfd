using System;
using System.Collections.Generic;

namespace CVInfoRetrievalService.DataContract
{
    public class BaseComponentObject
    {
    }
}
