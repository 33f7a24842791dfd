// Stand-in for one entry of the Windows share enumeration library (NetShareEnum): a folder shown as a share.
namespace com.pelvevel.biz.downloadCenter
{
    public class Share
    {
        public string NetName;
        public bool IsDefaultFileSystem;
    }
}
