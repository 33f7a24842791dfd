using System;
using System.Threading;

namespace DM2WebLib.DM2Cache
{
    /// <summary>
    /// Takes a read or write lock of a ReaderWriterLockSlim and releases it when disposed, so a
    /// using block holds the lock for exactly its body.
    /// </summary>
    public sealed class ReadWriterLockMgr : IDisposable
    {
        private readonly ReaderWriterLockSlim rwLock;
        private bool readHeld;
        private bool writeHeld;

        public ReadWriterLockMgr(ReaderWriterLockSlim rwLock)
        {
            this.rwLock = rwLock;
        }

        public void ReadLock()
        {
            rwLock.EnterReadLock();
            readHeld = true;
        }

        public void WriteLock()
        {
            rwLock.EnterWriteLock();
            writeHeld = true;
        }

        public void Dispose()
        {
            if (writeHeld)
            {
                writeHeld = false;
                rwLock.ExitWriteLock();
            }
            if (readHeld)
            {
                readHeld = false;
                rwLock.ExitReadLock();
            }
        }
    }
}
