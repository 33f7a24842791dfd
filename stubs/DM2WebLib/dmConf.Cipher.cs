// Stand-in for the product's credential cipher as the settings class offers it (decodePass, encodePass,
// GetDecryptedPassword, getDecryptedString, getEncryptedString), which cannot be had here: each gives its
// input back as it is, so a password or string is stored and read in the form it was given.
namespace DM2WebLib
{
    public static partial class dmConf
    {
        public static string decodePass(string value) { return value; }
        public static string encodePass(string value) { return value; }
        public static string GetDecryptedPassword(string value) { return value; }
        public static string getDecryptedString(string value) { return value; }
        public static string getEncryptedString(string value) { return value; }
    }
}
