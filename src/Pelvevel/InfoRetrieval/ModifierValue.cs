namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Values of value modifiers (how a value is transformed before matching).
    /// </summary>
    public enum ModifierValue
    {
        MOD_XFORMASIS
    }
}
