namespace AppDataContract
{
    public class DCLookupEntity
    {
        public string description;
        public DCEntityType entityType;
        public int id;
        public string name;
    }
}
