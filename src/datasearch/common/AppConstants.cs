namespace datasearch.common
{
    public static class AppConstants
    {
        /// <summary>
        /// Flags of a download-center entity's attribute field.
        /// </summary>
        public enum DCEntityAttribute
        {
            OPEN_ACCESS = 1
        }

        public enum PackageStatus
        {
            APPROVED = 1,
            DELETED = 2
        }
    }
}
