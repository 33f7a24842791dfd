/*
 * File system item: path strings, guids, archive position, sizes, times and mode bits; only size
 * has an is...Set bool.
 */
namespace IndexingMsg
{
    public class FSItem
    {
        public string path, link, versionGuid, objectGuid, parentGuid;
        public uint flags, afileNumber;
        public long offset, size, mediaSize, modifiedtime, changetime, backupTime;
        public bool issizeSet;
        public uint mode;
    }
}
