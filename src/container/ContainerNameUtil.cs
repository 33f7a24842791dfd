using System.Collections.Concurrent;

namespace com.pelvevel.biz.container
{
    public static class ContainerNameUtil
    {
        private static readonly ConcurrentDictionary<string, string> containerNames = new ConcurrentDictionary<string, string>();

        /// <summary>Remembers the container's full name by its GUID; a later name replaces an earlier one.</summary>
        public static void addItemToMap(string containerGuid, string containerFullName)
        {
            if (!string.IsNullOrEmpty(containerGuid))
                containerNames[containerGuid] = containerFullName;
        }
    }
}
