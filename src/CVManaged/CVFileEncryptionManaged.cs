/*
 * Both decryptFile overloads, one keyed by a subclient ID and one by an encryption key, throw
 * NotImplementedException on every call, so the buffer is never written.
 */
using System;

namespace CVManaged
{
    public class CVFileEncryptionManaged
    {
        public int  decryptFile(string fileName, int nSubclientID, IntPtr buffer, long offset, int nSize)
        {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }

        public int decryptFile(string fileName, string encKey, IntPtr buffer, long offset, int nSize)
        {
            throw new NotImplementedException("This functionality is not yet implemented for .Net core!!");
        }
    }
}
