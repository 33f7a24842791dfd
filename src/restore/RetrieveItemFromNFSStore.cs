/*
 * Describes an item kept in an NFS object store and opens a stream to read it. The constructor
 * sets the subclient, application id, document id and file name. StartRetrieve builds a new
 * CVNFSFileStream from these values and Length, using GetCIFile.CHUNK_SIZE as the chunk size. Each
 * call creates a new stream.
 */
using System;
using DM2WebLib.NFSObjectStore;
using DM2WebLib;
using com.pelvevel.biz.downloadFile;
using com.pelvevel.biz.legacy;


namespace com.pelvevel.biz.restore
{
	public class RetrieveItemFromNFSStore
	{
        private string turboGuid=String.Empty;
        private string documentId = String.Empty;
        private long length;
        private string fileName = String.Empty;
        private uint appId;
        private string subClientName = String.Empty;

        private EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();

        /// <summary>
        /// Length is not set here and stays 0 unless assigned through the Length property before
        /// StartRetrieve.
        /// </summary>
        public  RetrieveItemFromNFSStore(string subClientName, int appId, string documentId, string fileName)
        {
            this.subClientName = subClientName;
            // In an unchecked context a negative appId wraps around, so -1 becomes 4294967295.
            this.appId = (uint)appId;
            this.documentId = documentId;
            this.fileName = fileName;
        }

		/// <summary>
		/// TurboGuid is stored but not passed to StartRetrieve.
		/// </summary>
		public string TurboGuid {
			set { turboGuid = value; }
			get { return turboGuid; }
		}

		public string DocumentId {
			set { documentId = value; }
			get { return documentId; }
		}

        public long Length
        {
            set { length = value; }
            get { return length; }
        }

        public string FileName
        {
            set { fileName = value; }
            get { return fileName; }
        }

        public string SubClientName
        {
            set { subClientName = value; }
            get { return subClientName; }
        }
        
        public uint AppId
        {
            set { appId = value; }
            get { return appId; }
        }

        public CVNFSFileStream StartRetrieve()
        {


            return new CVNFSFileStream(subClientName, appId, documentId, fileName, length, GetCIFile.CHUNK_SIZE);


        }

	}
}
