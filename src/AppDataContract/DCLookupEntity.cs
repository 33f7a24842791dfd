namespace AppDataContract
{
    /// <summary>
    /// Lookup entry with numeric id and attribute, name, description and DCEntityType kind.
    /// </summary>
    public class DCLookupEntity
    {
        public int attribute;
        public string description;
        public DCEntityType entityType;
        public int id;
        public string name;
    }
}
