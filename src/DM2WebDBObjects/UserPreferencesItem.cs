/*
 * Holds one user's interface preferences. At construction it seeds a group of settings from the
 * dmSetting store, then exposes them, along with form-control state, through plain properties. The
 * constructor looks up each setting by its EDMSetting name. A null result keeps the field's
 * built-in default, and the four numeric limits also keep their defaults when the stored text does
 * not parse as an unsigned integer. The remaining members (trees, lists, checkboxes) are not
 * loaded here; they start at their initializers or type defaults until callers assign them.
 */
using DM2WebLib;
using DM2WebDB;

namespace DM2WebDBObjects
{
    public class UserPreferencesItem
    {
        /// <summary>
        /// The GUID is only stored; the constructor's lookups pass just the setting name, not this
        /// value.
        /// </summary>
        private string userGUID;
        private string userName;
        /// <summary>
        /// These control-state fields have no initializer, so they start as 0, null or false.
        /// </summary>
        private int _DropDownList1;
        private int _dateRangeList;
        private int _timeList;
        private string _FileTree;
        private string _EmailTree;
        private int _DateDropDown;
        private bool _ExpandGrpsChkBx;
        private int _DataOwnedByDrpDownList;
        private string _ApptypTree;
        private bool _EnableFailedFileCB;
        private bool _BackupJobsCheckBox;
        private bool _ContentIndexingJobsCheckBox;
        private int _AutoRedirectAfterResultsAdd;

        // variables for user preferences
        ulong maxNumResultSets = 500;	// set default to 500
        /// <summary>
        /// The limits in this group keep their defaults unless the constructor reads a stored value
        /// that parses as a ulong.
        /// </summary>
        ulong maxNumQueries = 100;
        ulong numResultsPerPageInResultSet = 10;
        ulong numResultsPerPageInSearchRes = 10;
        // string declarations used only for the EndUserbasedsecurity Class.
        string endUserBasedSecurity = "Based on recipients";
        /// <summary>
        /// Flag-like settings are held as text rather than booleans, so whatever string the store
        /// returns is kept unchanged.
        /// </summary>
        string hideFileAdvanceTab = "True";
        string hideEmailAdvanceTab = "True";
        string defaultSearchTabToShow = "All";
        string switchReviewSetOnItemAdd = "On";
        string emailExportToPST = "Off";
        string enableDocHighlight = "On";
        string disableBrowse = "True";
        string disableMycontents = "False";
        string disableSearch = "True";
        /// <summary>
        /// These three checkbox defaults and the query language are never read from settings; they
        /// keep these values until assigned.
        /// </summary>
        bool _SearchFileCB = true;
        bool _SearchEmailCB = true;
        bool _SearchAllVerRB = true;
        string _QueryLangList = "en-english";

        public UserPreferencesItem(string _userGUID)
        {
            // If any lookup below throws, the exception leaves the constructor and no object is
            // produced.
            userGUID = _userGUID;
            object tmp = null;
            // Reused by every TryParse below. It is only read right after a successful parse, so a
            // value left from one setting never reaches another.
            ulong parsed;

            // read all settings from database first
            tmp = new dmSetting().GetSetting(EDMSetting.DisableBrowse.ToString());
            // A new dmSetting is created for each lookup. On a null return the default above
            // stays; any non-null object is stored through ToString.
            if (tmp != null)
                disableBrowse = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.DisableMyContents.ToString());
            if (tmp != null)
                disableMycontents = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.DisableSearch.ToString());
            if (tmp != null)
                disableSearch = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.EndUserBasedSecurity.ToString());
            if (tmp != null)
                endUserBasedSecurity = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.HideFileAdvanceTab.ToString());
            if (tmp != null)
                hideFileAdvanceTab = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.HideEmailAdvanceTab.ToString());
            if (tmp != null)
                hideEmailAdvanceTab = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.DefaultSearchTabToShow.ToString());
            if (tmp != null)
                defaultSearchTabToShow = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.SwitchReviewSetOnItemAdd.ToString());
            if (tmp != null)
                switchReviewSetOnItemAdd = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.MaxNumResultSets.ToString());
            // Both the null check and TryParse must pass. For example, "250" sets 250, while "-5"
            // or "abc" fail to parse and leave 500 in place. A stored "0" is accepted and sets the
            // limit to 0.
            if (tmp != null && ulong.TryParse(tmp.ToString(), out parsed))
                maxNumResultSets = parsed;

            tmp = new dmSetting().GetSetting(EDMSetting.MaxNumQueries.ToString());
            if (tmp != null && ulong.TryParse(tmp.ToString(), out parsed))
                maxNumQueries = parsed;

            tmp = new dmSetting().GetSetting(EDMSetting.NumResultsPerPageInResSet.ToString());
            if (tmp != null && ulong.TryParse(tmp.ToString(), out parsed))
                numResultsPerPageInResultSet = parsed;

            tmp = new dmSetting().GetSetting(EDMSetting.NumResultsPerPageInSearchRes.ToString());
            if (tmp != null && ulong.TryParse(tmp.ToString(), out parsed))
                numResultsPerPageInSearchRes = parsed;

            // Each lookup writes a different field, so the order of lookups does not change the
            // result.
            tmp = new dmSetting().GetSetting(EDMSetting.EmailExportToPST.ToString());
            if (tmp != null)
                emailExportToPST = tmp.ToString();

            tmp = new dmSetting().GetSetting(EDMSetting.EnableDocHighlight.ToString());
            if (tmp != null)
                enableDocHighlight = tmp.ToString();
        }

        #region getters and setters
        /// <summary>
        /// Setters change the loaded values in memory only; nothing here writes them back to the
        /// settings store.
        /// </summary>
        public ulong MaxNumResultSets { get { return maxNumResultSets; } set { maxNumResultSets = value; } }
        public ulong MaxNumQueries { get { return maxNumQueries; } set { maxNumQueries = value; } }
        public ulong NumResultsPerPageInResultSet { get { return numResultsPerPageInResultSet; } set { numResultsPerPageInResultSet = value; } }
        public ulong NumResultsPerPageInSearchResults { get { return numResultsPerPageInSearchRes; } set { numResultsPerPageInSearchRes = value; } }

        public string EndUserBasedSecurity { get { return endUserBasedSecurity; } set { endUserBasedSecurity = value; } }
        public string HideFileAdvanceTab { get { return hideFileAdvanceTab; } set { hideFileAdvanceTab = value; } }
        public string HideEmailAdvanceTab { get { return hideEmailAdvanceTab; } set { hideEmailAdvanceTab = value; } }

        public string DisableBrowse { get { return disableBrowse; } set { disableBrowse = value; } }
        public string DisableMycontents { get { return disableMycontents; } set { disableMycontents = value; } }
        public string DisableSearch { get { return disableSearch; } set { disableSearch = value; } }
        public string DefaultSearchTabToShow { get { return defaultSearchTabToShow; } set { defaultSearchTabToShow = value; } }
        public string SwitchReviewSetOnItemAdd { get { return switchReviewSetOnItemAdd; } set { switchReviewSetOnItemAdd = value; } }
        public string EmailExportToPST { get { return emailExportToPST; } set { emailExportToPST = value; } }
        public string EnableDocHighlight { get { return enableDocHighlight; } set { enableDocHighlight = value; } }

        public string UserName { get { return userName; } set { userName = value; } }
        public int DropDownList1 { get { return _DropDownList1; } set { _DropDownList1 = value; } }
        public int dateRangeList { get { return _dateRangeList; } set { _dateRangeList = value; } }
        public int timeList { get { return _timeList; } set { _timeList = value; } }
        public bool SearchFileCB { get { return _SearchFileCB; } set { _SearchFileCB = value; } }
        public string FileTree { get { return _FileTree; } set { _FileTree = value; } }
        public string EmailTree { get { return _EmailTree; } set { _EmailTree = value; } }
        public int DateDropDown { get { return _DateDropDown; } set { _DateDropDown = value; } }
        public bool SearchEmailCB { get { return _SearchEmailCB; } set { _SearchEmailCB = value; } }
        public bool ExpandGrpsChkBx { get { return _ExpandGrpsChkBx; } set { _ExpandGrpsChkBx = value; } }
        public int DataOwnedByDrpDownList { get { return _DataOwnedByDrpDownList; } set { _DataOwnedByDrpDownList = value; } }
        public string ApptypTree { get { return _ApptypTree; } set { _ApptypTree = value; } }
        public bool EnableFailedFileCB { get { return _EnableFailedFileCB; } set { _EnableFailedFileCB = value; } }
        public bool BackupJobsCheckBox { get { return _BackupJobsCheckBox; } set { _BackupJobsCheckBox = value; } }
        public bool ContentIndexingJobsCheckBox { get { return _ContentIndexingJobsCheckBox; } set { _ContentIndexingJobsCheckBox = value; } }
        public bool SearchAllVerRB { get { return _SearchAllVerRB; } set { _SearchAllVerRB = value; } }
        public string QueryLangList { get { return _QueryLangList; } set { _QueryLangList = value; } }
        public int AutoRedirectAfterResultsAdd { get { return _AutoRedirectAfterResultsAdd; } set { _AutoRedirectAfterResultsAdd = value; } }
        #endregion

    }
}
