/*
 * Identifies a client group by its id only.
 */
namespace CvEntitiesMsg
{
    public class ClientGroupEntity
    {
        public int clientGroupId;
    }
}
