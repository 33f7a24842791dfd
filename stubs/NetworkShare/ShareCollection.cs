// Stand-in for the Windows share enumeration library (NetShareEnum, not on this machine): the host is
// taken as a folder this machine reaches as it is, and its subfolders are its file-system shares.
using System.Collections.Generic;
using System.IO;

namespace com.pelvevel.biz.downloadCenter
{
    public class ShareCollection : List<Share>
    {
        public static ShareCollection GetShares(string host)
        {
            ShareCollection shares = new ShareCollection();
            if (Directory.Exists(host))
            {
                foreach (string dir in Directory.GetDirectories(host))
                {
                    shares.Add(new Share { NetName = Path.GetFileName(dir), IsDefaultFileSystem = true });
                }
            }
            return shares;
        }
    }
}
