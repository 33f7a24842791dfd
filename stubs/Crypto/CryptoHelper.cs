// Stand-in for the product's credential cipher (its key set up from the CommServe GUID), which cannot be
// had here: init refuses every key, so no message is decrypted and an auto-login message is refused.
namespace com.pelvevel.biz.common
{
    public class CryptoHelper
    {
        public bool init(string key)
        {
            return false;
        }

        public string DecryptStringFromBytes(byte[] data)
        {
            throw new System.NotSupportedException("The credential cipher is not available.");
        }
    }
}
