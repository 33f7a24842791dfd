namespace DM2WebLib.Utils.Utilities
{
    /// <summary>State of a web action (download, export) as stored with it; Completed is 100 percent.</summary>
    public enum WebActionsStatus
    {
        Completed = 100
    }
}
