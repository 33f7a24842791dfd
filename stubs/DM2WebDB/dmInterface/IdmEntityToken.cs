// Stand-in for the management server's entity-token interface.
namespace DM2WebDB.dmInterface
{
    public interface IdmEntityToken
    {
        object getEntityTokenList();
    }
}
