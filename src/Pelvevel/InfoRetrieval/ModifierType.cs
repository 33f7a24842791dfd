namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Names of value modifiers (how a value is matched).
    /// </summary>
    public enum ModifierType
    {
        MOD_TYPE_EXACTVALUE
    }
}
