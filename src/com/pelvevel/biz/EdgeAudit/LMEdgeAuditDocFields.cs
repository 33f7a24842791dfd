/*
 * Holds the document field names for stored edge audit records, covering most concepts in
 * EdgeAuditTemplateFields in lower case with a suffix. Fields for ids, sizes, types, consoletype
 * and createdtime end in _if, activitytime alone ends in _tf, and the rest end in _lf. LOGLINE has
 * no suffix.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.EdgeAudit
{
    public static class LMEdgeAuditDocFields
    {
        public const string DESCRIPTION = "description_lf";
        public const string LOGLINE = "LogLine";
        public const string HOSTNAME = "hostname_lf";
        public const string FILENAME = "filename_lf";
        public const string SIZEINBYTES = "sizeinbytes_if";
        public const string TYPE = "type_if";
        public const string ITEMGUID = "itemguid_lf";
        public const string VERSIONGUID = "versionguid_lf";
        public const string PARENTGUID = "parentguid_lf";
        public const string APPID = "appid_if";
        public const string CREATEDTIME = "createdtime_if";
        public const string CONSOLETYPE = "consoletype_if";
        public const string DEVICEID = "deviceid_lf";
        public const string CLIENTID = "clientid_if";
        public const string USERGUID = "userguid_lf";
        public const string USERNAME = "username_lf";
        public const string USERDISPLAYNAME = "userdisplayname_lf";
        public const string USERID = "userid_if";
        public const string ISFOLDER = "isfolder_lf";
        public const string PARENTFOLDER = "parentfolder_lf";
        public const string OLDFILENAME = "oldfilename_lf";
        /// <summary>
        /// Its value is oldparentname_lf, so it corresponds to OLDPARENTNAME in the template fields
        /// rather than to a folder-named field.
        /// </summary>
        public const string OLDPARENTFOLDER = "oldparentname_lf";
        public const string SHAREOWNERID = "shareownerid_if";
        public const string SHAREDUSERINFO = "shareduserinfo_lf";
        public const string SHARENAME = "sharename_lf";
        public const string SHAREID = "shareid_if";
        public const string SHARETYPE = "sharetype_if";
        public const string ACTIVITYTIME = "activitytime_tf";
        public const string ASSOCIATEDSHARES = "associatedshares_lf";
        public const string SHAREIDNAME = "shareidname_lf";
        public const string ISSHARE = "isshare_lf";
    }
}
