/*
 * Declares an empty type with no fields or methods.
 */
using System;
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GAppType
    {
    }
}
