namespace AppMsg
{
    public class DCLookupEntity
    {
        public int attribute;
        public DM2WebLib.DCEntityType entityType;
        public int id;
    }
}
