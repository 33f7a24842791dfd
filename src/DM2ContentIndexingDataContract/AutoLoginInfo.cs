/*
 * Carries a single encrypted message string.
 */
namespace DM2ContentIndexingDataContract
{
    public class AutoLoginInfo
    {
        public string encryptedMessage;
    }
}
