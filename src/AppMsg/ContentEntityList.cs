using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Wrapper listing ContentEntity entries in ceList.
    /// </summary>
    public class ContentEntityList
    {
        public List<ContentEntity> ceList;
    }
}
