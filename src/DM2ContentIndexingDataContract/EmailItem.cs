/*
 * Holds one email id as a string.
 */
namespace DM2ContentIndexingDataContract
{
    public class EmailItem
    {
        public string emailId;
    }
}
