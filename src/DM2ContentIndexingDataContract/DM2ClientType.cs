/*
 * Declares no named values, so its fields default to zero and any other value needs a cast.
 */
namespace DM2ContentIndexingDataContract
{
    public enum DM2ClientType
    {
    }
}
