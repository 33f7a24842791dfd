// Stand-in for the native reader of Windows Installer packages (msi.dll is not on this machine):
// every call fails as an unreadable package does.
using System;

namespace DM2WebLib.UnManagedWrappers
{
    public static class MsiInfo
    {
        public static string GetProperty(string msiPath, string property)
        {
            throw new PlatformNotSupportedException("Windows Installer is not on this machine; cannot read " + msiPath);
        }

        public static bool Is64BitMSI(string msiPath)
        {
            throw new PlatformNotSupportedException("Windows Installer is not on this machine; cannot read " + msiPath);
        }
    }
}
