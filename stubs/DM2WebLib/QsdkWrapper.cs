// Stand-in for the native QSDK wrapper's session scope (QsdkWrapper): the QSDK calls made inside it need no native session here.
using System;

namespace DM2WebLib
{
    public class QsdkWrapper : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
