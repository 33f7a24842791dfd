namespace DM2WebLib
{
    public static class APPTYPECONSTANTS
    {
        /// <summary>The code names no number for cloud apps: an id no other app type of the code uses.</summary>
        public const int CV_APPTYPE_CLOUD_APPS = 300;
    }
}
