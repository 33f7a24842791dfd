/*
 * One stored parameter of a result set: numeric key, ParamName, string value, owning user and a
 * creation time kept as a string.
 */
namespace DM2ContentIndexingDataContract
{
    public class ParamDetails
    {
        public long key;
        public string resultSetId;
        public string paramValue;
        public ParamName name;
        public string userGuid;
        public string userName;
        public string createDateTime;
    }
}
