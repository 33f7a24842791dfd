/*
 * Flag values Clouds (1) and Engines (2) combine; both together make 3.
 */
using System;

namespace AppMsg
{
    [Flags]
    public enum ExchangeServerDisplayMode
    {
        Clouds = 1,
        Engines = 2
    }
}
