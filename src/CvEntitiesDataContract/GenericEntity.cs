using System;
using System.Collections.Generic;

namespace CvEntitiesDataContract
{
    public class GenericEntity
    {
    }
}
