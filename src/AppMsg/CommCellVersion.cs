namespace AppMsg
{
    /// <summary>
    /// Version given as a release id plus a service pack number.
    /// </summary>
    public class CommCellVersion
    {
        public int releaseID;
        public int servicePack;
    }
}
