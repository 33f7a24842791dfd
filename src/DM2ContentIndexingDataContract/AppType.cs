using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class AppType
    {
        public int id;
        public List<SubClient> subclients;
    }
}
