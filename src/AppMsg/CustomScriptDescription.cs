namespace AppMsg
{
    /// <summary>
    /// Script identified by guid and revision, with minimum and maximum CommCellVersion bounds.
    /// </summary>
    public class CustomScriptDescription
    {
        public string guid;
        public int revision;
        public CommCellVersion minCommCellVersion;
        public CommCellVersion maxCommCellVersion;
    }
}
