using System.Text.RegularExpressions;

namespace Pelvevel.Utils
{
    public static class TextUtils
    {
        /// <summary>Replaces every match of the pattern with the replacement.</summary>
        public static string ProcessSpecialCharacters(string input, string pattern, string replacement)
        {
            return input == null ? null : Regex.Replace(input, pattern, replacement);
        }

        /// <summary>Puts the escape text before every match of the pattern.</summary>
        public static string EscapeCharsInString(string input, string pattern, string escape)
        {
            return input == null ? null : Regex.Replace(input, pattern, m => escape + m.Value);
        }
    }
}
