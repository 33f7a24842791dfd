using System.Text;

namespace com.pelvevel.biz.common
{
    // Stand-in for the product's credential cipher: the message is taken as given (UTF-8), nothing is decrypted.
    public class CryptoHelper
    {
        public bool init(string key)
        {
            return !string.IsNullOrEmpty(key);
        }

        public string DecryptStringFromBytes(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
