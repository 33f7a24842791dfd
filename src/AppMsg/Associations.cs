using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Wrapper holding a list of generic entities.
    /// </summary>
    public class Associations
    {
        public List<CvEntitiesMsg.GenericEntity> entity;
    }
}
