/*
 * Returns an opened file's content and path, with any errors.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class OpenFileResp
    {
        public List<Error> errList;
        public FileData fileContent;
        public string filePath;
    }
}
