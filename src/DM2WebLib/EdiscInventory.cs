namespace DM2WebLib
{
    /// <summary>Imported with using static by the e-discovery helper; src/ uses none of its members.</summary>
    public static class EdiscInventory
    {
    }
}
