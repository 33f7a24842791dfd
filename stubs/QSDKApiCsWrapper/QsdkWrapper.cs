// Stand-in for the native QSDK wrapper's session scope (QSDKApiCsWrapper.QSDKApi.QsdkWrapper): the QSDK calls made inside it need no native session here.
using System;

namespace QSDKApiCsWrapper.QSDKApi
{
    public class QsdkWrapper : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
