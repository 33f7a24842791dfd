using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Wrapper holding the owner entities as a list.
    /// </summary>
    public class ClientOwners
    {
        public List<CvEntitiesMsg.GenericEntity> owners;
    }
}
