/*
 * Serializable holder for one media record's eight text attributes: id, export and media
 * locations, barcode, library, media type, storage policy and copy name. Each public property
 * reads and writes its own private field with no checks, so any value, including null, is kept
 * exactly as given.
 */
using System;

namespace DM2WebDBObjects
{

    /// <summary>
    /// Summary description for MediaObject.
    /// </summary>
    /// 
    [Serializable]
    public class MediaObject
    {
        public MediaObject()
        { }

        public string mediaId { get { return id; } set { id = value; } }
        public string exportLocation { get { return expLoc; } set { expLoc = value; } }
        public string mediaLocation { get { return mediaLoc; } set { mediaLoc = value; } }
        public string mediaBarcode { get { return barcode; } set { barcode = value; } }
        public string libraryName { get { return library; } set { library = value; } }
        public string mediaType { get { return mtype; } set { mtype = value; } }
        public string storagePolicyName { get { return storagePolicy; } set { storagePolicy = value; } }
        public string copyName { get { return copy; } set { copy = value; } }

        #region declares
        /// <summary>
        /// Nothing in this class assigns these fields, so any property that is never set reads back
        /// as null.
        /// </summary>
        private string id;
        private string expLoc;
        private string mediaLoc;
        private string barcode;
        private string library;
        private string mtype;
        private string storagePolicy;
        private string copy;
        #endregion
    }
}
