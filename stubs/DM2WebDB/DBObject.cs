// Stand-in for the management server's database-object kinds.
namespace DM2WebDB
{
    public enum DBObject
    {
        IDM_ENTITY_TOKEN
    }
}
