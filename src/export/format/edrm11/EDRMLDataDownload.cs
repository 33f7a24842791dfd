using System.Collections.Generic;

namespace com.pelvevel.biz.export.format.edrm11 {
    /// <summary>
    /// Core Data that will be feed to the EDRM XML Export
    /// </summary>
    public class EDRMData
    {
        /// <summary>
        /// Download Type for EDRM XML
        /// </summary>
        enum DownloadType { None, PST, CAB };
        /// <summary>
        /// Download type
        /// </summary>
        DownloadType downloadType;

        /// <summary>
        /// Type of download to be performed
        /// </summary>
        DownloadType TypeOfDownload
        {
            // Private property over a private enum, so the download type cannot be set or read
            // from outside this class.
            set { downloadType = value; }
            get { return downloadType; }
        }

        #region DOWNLOADINFO_1.1

        /// <summary>
        /// the Version of the Data Donwload Information
        /// </summary>
        string majorVer;

        /// <summary>
        /// the version of the schema
        /// </summary>
        string minorVer;

        /// <summary>
        /// the major version property
        /// </summary>
        public string MajorVer
        {
            set { majorVer = value; }
            get { return majorVer; }
        }

        /// <summary>
        /// Minor version property
        /// </summary>
        public string MinorVer
        {
            get
            {
                return minorVer;
            }
            set
            {
                minorVer = value;
            }
        }

        /// <summary>
        /// the destination path
        /// </summary>
        string downloadPath;

        /// <summary>
        /// root file path property
        /// </summary>
        public string DownloadPath
        {
            set { downloadPath = value; }
            get { return downloadPath; }
        }

        /// <summary>
        /// Container name 
        /// </summary>
        string containerName;

        /// <summary>
        /// Container Name Property
        /// </summary>
        public string ContainerName
        {
            get
            {
                return containerName;
            }

            set
            {
                containerName = value;
            }
        }

        /// <summary>
        /// the user login name
        /// </summary>
        string username;

        /// <summary>
        /// the username property
        /// </summary>
        public string Username
        {
            set { username = value; }
            get { return username; }
        }
        /// <summary>
        /// the commcell name
        /// </summary>
        string commClientName;

        /// <summary>
        /// comm client name property
        /// </summary>
        public string CommClientName
        {
            set { commClientName = value; }
            get { return commClientName; }
        }

        /// <summary>
        /// The result item List
        /// </summary>
        List<string> resultItemList;

        /// <summary>
        /// the result item list for export
        /// </summary>
        public List<string> ResultItemList
        {
            get
            {
                return resultItemList;
            }

            set
            {
                resultItemList = value;
            }
        }

        /// <summary>
        /// the description for the export
        /// </summary>
        string description;

        /// <summary>
        /// Description property
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
            }
        }

        /// <summary>
        /// the paging information of the export
        /// </summary>
        PagingData pagingInfo;

        /// <summary>
        /// the paging data for the export
        /// </summary>
        public PagingData PagingInfo
        {
            set { pagingInfo = value; }
            get { return pagingInfo; }
        }
        #endregion
    }

    /// <summary>
    /// Class holding the next page and the previous page links respectively.
    /// Forms the basis of the "Page Information" tag, that can be seen in most XML structures.
    /// </summary>
    public class PagingData
    {
        /// <summary>
        /// the declearation of the next page for the pagination
        /// </summary>
        private string nextPageLinkStr;
        /// <summary>
        /// the declaration of the previous page for the pagination
        /// </summary>
        private string prevPageLinkStr;


        /// <summary>
        /// Both links start as empty strings rather than null, so the export's emptiness check
        /// treats a fresh instance as having no paging.
        /// </summary>
        public PagingData()
        {
            nextPageLinkStr = string.Empty;
            prevPageLinkStr = string.Empty;
        }
        /// <summary>
        /// the next link getter and setter to set the queury string for the next page for html rendering
        /// </summary>
        public string NextPageLink
        {
            set
            {
                nextPageLinkStr = value;
            }

            get
            {
                return nextPageLinkStr;
            }
        }

        /// <summary>
        /// the previous Page text to be used to set the previous query string for html rendering
        /// </summary>
        public string PreviousPageLink
        {
            set
            {
                prevPageLinkStr = value;
            }

            get
            {
                return prevPageLinkStr;
            }
        }
    }
}
