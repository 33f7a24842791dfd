// Stand-in for the management server's restore options of a power-restore request.
namespace DM2WebDB
{
    public class StartRestoreReq
    {
        public bool restoreDeletedFiles;
        public long fromTime;
        public long toTime;
    }
}
