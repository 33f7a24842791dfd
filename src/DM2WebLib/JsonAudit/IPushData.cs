namespace DM2WebLib.JsonAudit
{
    /// <summary>A record posted as JSON to an index (its public properties are the fields).</summary>
    public interface IPushData
    {
    }
}
