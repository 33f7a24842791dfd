namespace AppMsg
{
    /// <summary>
    /// Entity carrying its entity name, internal name and locale name.
    /// </summary>
    public class ContentEntity
    {
        public string entityName;
        public string internalName;
        public string localeName;
    }
}
