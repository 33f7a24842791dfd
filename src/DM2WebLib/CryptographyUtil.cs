using System;
using System.Security.Cryptography;
using System.Text;

namespace DM2WebLib
{
    public static class CryptographyUtil
    {
        /// <summary>The SHA-256, by the caller's hasher, of the text's UTF-8 bytes, as lower-case hex.</summary>
        public static string GetSha256Hash(string text, SHA256 sha256)
        {
            return Convert.ToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
        }
    }
}
