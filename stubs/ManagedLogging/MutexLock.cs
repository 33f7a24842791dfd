// Stand-in for the managed utility library's named lock (ManagedLogging.MutexLock): a named System.Threading.Mutex held until disposed.
using System;
using System.Threading;

namespace ManagedLogging
{
    public sealed class MutexLock : IDisposable
    {
        private readonly Mutex mutex;

        public MutexLock(string name)
        {
            mutex = new Mutex(false, name);
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
            }
        }

        public void Dispose()
        {
            mutex.ReleaseMutex();
            mutex.Dispose();
        }
    }
}
