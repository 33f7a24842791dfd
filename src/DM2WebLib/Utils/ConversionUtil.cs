namespace DM2WebLib.Utils
{
    public static class ConversionUtil
    {
        /// <summary>The number the text holds, else the fallback.</summary>
        public static int ParseInt(string value, int fallback)
        {
            int result;
            return int.TryParse(value, out result) ? result : fallback;
        }
    }
}
