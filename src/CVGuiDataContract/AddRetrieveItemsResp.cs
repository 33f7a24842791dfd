using System;
using System.Collections.Generic;

namespace CVGuiDataContract
{
    public class AddRetrieveItemsResp
    {
    }
}
