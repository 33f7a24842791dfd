namespace AppMsg
{
    /// <summary>
    /// Declares no fields, so an instance carries no data.
    /// </summary>
    public class ADSIDInfo
    {
    }
}
