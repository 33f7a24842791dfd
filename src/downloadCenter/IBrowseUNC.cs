/*
 * Defines a contract to browse a remote UNC path with a username and password, returning the
 * browse response paired with an error object. A flag marks whether the password arrives
 * encrypted. A share type enum is also declared.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.indexing.datacontract;
namespace com.pelvevel.biz.downloadCenter
{
    public interface IBrowseUNC
    {
        Tuple<AppMsg.MachineBrowseResp, DM2ContentIndexingMsg.Error> BrowseUNC(string remotePath, string username, string password, bool isPasswordEncrypted);
    }

    /// <summary>
    /// File, File Folder or Print Queue
    /// </summary>
    [Flags]
    public enum ShareType
    {
        Disk = 0x0,
        Printer = 0x1,
        Device = 0x2,
        IPC = 0x3,
        Special = int.MinValue,
    }
}
