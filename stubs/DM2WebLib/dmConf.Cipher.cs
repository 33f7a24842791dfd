// Stand-in for the product's credential cipher as the settings class offers it (decodePass, encodePass,
// GetDecryptedPassword, getDecryptedString, getEncryptedString), which cannot be had here: each gives its
// input back as it is, so a password or string is stored and read in the form it was given. Likewise the
// management server's credential format (DecryptInputString, DecryptInputStringUTF16,
// decodeBase64AndCVEncrypt(Chunks), decodeCVPwdAndEncodeBase64(Chunks)): they take and give the value as
// stored, plainly (only the Base64 steps their names state are done); GetDecryptStringSqlAccessInfo reads the
// management server's SQL access as user:password.
using System;

namespace DM2WebLib
{
    public static partial class dmConf
    {
        public static string decodePass(string value) { return value; }
        public static string encodePass(string value) { return value; }
        public static string GetDecryptedPassword(string value) { return value; }
        public static string getDecryptedString(string value) { return value; }
        public static string getEncryptedString(string value) { return value; }

        public static string DecryptInputString(string value, ref int length)
        {
            length = value == null ? 0 : value.Length;
            return value;
        }

        public static string DecryptInputStringUTF16(string value, ref int length)
        {
            return DecryptInputString(value, ref length);
        }

        /// <summary>Base64 in, the stored form out; an undecodable value is kept as it is where tolerant.</summary>
        public static string decodeBase64AndCVEncrypt(string value, bool tolerant = true)
        {
            try
            {
                return DecodeBase64(value);
            }
            catch (FormatException)
            {
                if (!tolerant)
                    throw;
                return value;
            }
        }

        public static string decodeBase64AndCVEncryptChunks(string value, bool tolerant = true)
        {
            return decodeBase64AndCVEncrypt(value, tolerant);
        }

        public static string decodeCVPwdAndEncodeBase64(string value, bool skipEmpty = true)
        {
            return skipEmpty && string.IsNullOrEmpty(value) ? value : EncodeBase64(value);
        }

        public static string decodeCVPwdAndEncodeBase64Chunks(string value, bool skipEmpty = true)
        {
            return decodeCVPwdAndEncodeBase64(value, skipEmpty);
        }

        /// <summary>The management server's SQL access, stored as user:password.</summary>
        public static DBInfo GetDecryptStringSqlAccessInfo(string sqlAccessInfo)
        {
            if (string.IsNullOrEmpty(sqlAccessInfo))
                return null;
            int colon = sqlAccessInfo.IndexOf(':');
            return colon < 0 ? new DBInfo { sUser = sqlAccessInfo, sCred = string.Empty }
                : new DBInfo { sUser = sqlAccessInfo.Substring(0, colon), sCred = sqlAccessInfo.Substring(colon + 1) };
        }
    }
}
