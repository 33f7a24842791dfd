/*
 * Holds the settings for one search request: which data to search, paging, file size bounds,
 * keywords and query identity, plus nested option objects for emails, files and common fields. The
 * constructor builds those nested objects and fills fields.Options and fields.QueryLanguage from
 * WebUtilities. Most properties are plain get/set pairs over private fields. The archive, journal,
 * backup, Lotus Notes and SharePoint flags work differently: their setters only store a value
 * while SearchEmails or SearchFiles is already true. Set those two switches first; otherwise a
 * later flag assignment is dropped and the flag keeps its earlier value, false by default.
 */
using DM2WebLib;
using DM2WebLib.Query_XML_Classes;


public class BasicSearchOptions
{
    /// <summary>
    /// Both are created by the constructor, so they are non-null unless a caller assigns null
    /// through EmailOptions or FileOptions.
    /// </summary>
    private EMailsAdvanced _emailOptions;
    private FilesAdvanced _fileOptions;
    public CommonFields fields;
    /// <summary>
    /// The constructor does not set apptypeAdv, so it stays null until a caller assigns it.
    /// </summary>
    public AppTypeAdvanced apptypeAdv;
    public CommonFieldsAdminComp commonFieldAdminComp;
    public UIDataHolder UIHolder;
    /// <summary>
    /// These location flags start false and change only through their gated property setters.
    /// </summary>
    private bool _exEMailArchived;
    private bool _exEMailJournaled;
    private bool _exEMailBackedup;
    private bool _fileArchived;
    private bool _fileBackeup;
    private bool _lotusNotes;
    private bool _sharePoint;
    private bool _sharePointArchived;
    private bool _sharePointBackedup;

    /// <summary>
    /// Unlike the location flags, these two are set with no precondition.
    /// </summary>
    private bool _hasAdvancedCriteria;
    private bool _hasFailedCriteria;

    private DM2WebLib.SearchDataResidingOn SearchOn;
    private DM2WebLib.QueryType QType;
    private DM2WebLib.FastRequestSource QSource;
    private System.Guid QId;
    private string Keywrds;
    /// <summary>
    /// The type is ulong, so neither offset nor page size can be negative, and nothing here checks
    /// one against the other.
    /// </summary>
    private ulong StrOffset;
    private ulong PgeSize;
    /// <summary>
    /// Nothing checks that MinFileSize is at most MaxFileSize; the two are stored as given.
    /// </summary>
    private ulong MinFileSize;
    private ulong MaxFileSize;
    private bool SearchHint;
    private bool searchfile;
    private bool searchEmail;
    private bool isRaw;

    /// <summary>
    /// The order matters: fields must exist before the WebUtilities results are written into it.
    /// </summary>
    public BasicSearchOptions()
    {
        this.UIHolder = new UIDataHolder();
        fields = new CommonFields();

        // The |= keeps any bits already in Options and adds the end-user options, so for other
        // users Options keeps whatever CommonFields starts with.
        if (pelvevel.utils.WebUtilities.isSiteEndUser())
        {
            fields.Options |= pelvevel.utils.WebUtilities.getOptions();
        }

        // Unlike Options, the query language is set for every user, end user or not.
        fields.QueryLanguage = pelvevel.utils.WebUtilities.getQueryLanguage();
        _emailOptions = new EMailsAdvanced();
        _fileOptions = new FilesAdvanced();
        this.commonFieldAdminComp = new CommonFieldsAdminComp();
    }
    public EMailsAdvanced EmailOptions
    {
        get
        {
            return _emailOptions;
        }
        set
        {
            _emailOptions = value;
        }
    }

    public FilesAdvanced FileOptions
    {
        get
        {
            return _fileOptions;
        }
        set
        {
            _fileOptions = value;
        }
    }

    public SearchDataResidingOn SearchDataOn
    {
        get
        {
            return SearchOn;
        }
        set
        {
            SearchOn = value;
        }
    }

    public QueryType Query_Type
    {
        get
        {
            return QType;
        }
        set
        {
            QType = value;
        }
    }

    public FastRequestSource QuerySource
    {
        get
        {
            return QSource;
        }
        set
        {
            QSource = value;
        }
    }

    public System.Guid QueryId
    {
        get
        {
            return QId;
        }
        set
        {
            QId = value;
        }
    }

    public string KeyWords
    {
        get
        {
            return Keywrds;
        }
        set
        {
            Keywrds = value;
        }
    }

    public ulong StartOffset
    {
        get
        {
            return StrOffset;
        }
        set
        {
            StrOffset = value;
        }
    }

    public ulong PageSize
    {
        get
        {
            return PgeSize;
        }
        set
        {
            PgeSize = value;
        }
    }

    public ulong MinumumFileSize
    {
        get
        {
            return MinFileSize;
        }
        set
        {
            MinFileSize = value;
        }
    }

    public ulong MaximumFileSize
    {
        get
        {
            return MaxFileSize;
        }
        set
        {
            MaxFileSize = value;
        }
    }

    public bool SearchHintIsRequired
    {
        get
        {
            return SearchHint;
        }
        set
        {
            SearchHint = value;
        }
    }

    public bool SearchFiles
    {
        get
        {
            return searchfile;
        }
        set
        {
            searchfile = value;
        }
    }

    public bool SearchEmails
    {
        get
        {
            return searchEmail;
        }
        set
        {
            searchEmail = value;
        }
    }

    public bool IsRawQuery
    {
        get
        {
            return isRaw;
        }
        set
        {
            isRaw = value;
        }
    }

    /// <summary>
    /// Gated on SearchEmails: setting LotusNotes = true while SearchEmails is false leaves it
    /// false. Turning SearchEmails off later does not clear a flag that is already set.
    /// </summary>
    public bool LotusNotes
    {
        get
        {
            return _lotusNotes;
        }
        set
        {
            if (searchEmail)
            {
                _lotusNotes = value;
            }
        }
    }

    /// <summary>
    /// SharePoint is gated on SearchFiles, the same switch as the file flags, not on an email or
    /// separate switch.
    /// </summary>
    public bool SharePoint
    {
        get
        {
            return _sharePoint;
        }
        set
        {
            if (searchfile)
            {
                _sharePoint = value;
            }
        }
    }

    /// <summary>
    /// The three Exchange flags follow the LotusNotes rule and only take a value while SearchEmails
    /// is true.
    /// </summary>
    public bool ExEMailArchived
    {
        get
        {
            return _exEMailArchived;
        }
        set
        {
            if (searchEmail)
            {
                _exEMailArchived = value;
            }
        }
    }
    
    public bool ExEMailJournaled
    {
        get
        {
            return _exEMailJournaled;
        }
        set
        {
            if (searchEmail)
            {
                _exEMailJournaled = value;
            }
        }
    }
    public bool ExEMailBackedup
    {
        get
        {
            return _exEMailBackedup;
        }
        set
        {
            if (searchEmail)
            {
                _exEMailBackedup = value;
            }
        }
    }
    /// <summary>
    /// File flags accept a value only while SearchFiles is true; with it false the assignment is
    /// ignored.
    /// </summary>
    public bool FileArchived
    {
        get
        {
            return _fileArchived;
        }
        set
        {
            if (searchfile)
            {
                _fileArchived = value;
            }
        }
    }
    public bool FilesBackedUp
    {
        get
        {
            return _fileBackeup;
        }
        set
        {
            if (searchfile)
            {
                _fileBackeup = value;
            }
        }
    }

    /// <summary>
    /// The SharePoint archive and backup flags depend on SearchFiles, not on the SharePoint
    /// property.
    /// </summary>
    public bool SPArchived
    {
        get
        {
            return _sharePointArchived;
        }
        set
        {
            if (searchfile)
            {
                _sharePointArchived = value;
            }
        }
    }

    public bool SPBackedUp
    {
        get
        {
            return _sharePointBackedup;
        }
        set
        {
            if (searchfile)
            {
                _sharePointBackedup = value;
            }
        }
    }

    /// <summary>
    /// No gating here: these criteria flags are stored whatever the search switches say.
    /// </summary>
    public bool isAdvCriteria
    {
        get
        {
            return _hasAdvancedCriteria;
        }
        set
        {
            _hasAdvancedCriteria = value;
        }
    }

    public bool isFailedJobCriteria
    {
        get
        {
            return _hasFailedCriteria;
        }
        set
        {
            _hasFailedCriteria = value;
        }
    }
}
