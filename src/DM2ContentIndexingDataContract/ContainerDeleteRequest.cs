/*
 * Asks to delete a list of containers of one entity type for a user.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class ContainerDeleteRequest
    {
        public List<Container> containers;
        public DM2EntityType entityType;
        public UserInfo userInfo;
    }
}
