/*
 * Only nests DataItemObject, which holds an int id, a name and a name GUID.
 */
namespace DM2ContentIndexingMsg
{
    public class dataitemdetails
    {
        public class DataItemObject
        {
            public int id;
            public string name;
            public string nameGUID;
        }
    }
}
