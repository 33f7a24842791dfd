/*
 * Chooses how imported Exchange index records are merged, keyed on four things: the source server
 * type, whether the destination mailbox is a user mailbox, the source schema version and the
 * destination collection version. Initialize first looks up the user-mailbox flag in the database,
 * then runs base initialization. GetMergeDetailsInfo builds a key from the first CI server in the
 * search request and reads the settings from a static table that compares keys by value. A
 * combination that is not in the table raises error 15304.
 */
using AppMsg;
using static Pelvevel.InfoRetrieval.Constants;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using IdaMsg;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public class ExchangeImportIndexHandler : ImportIndexHandler
    {
        /// <summary>
        /// Shared merge table. The MergeInfoComparer is required because MergeReqInfo does not
        /// override Equals, so default reference equality would make every lookup with a freshly
        /// built key miss. Adding a combination that is already present makes the initializer's Add
        /// throw, so the class fails to initialize. V1-collection entries use defaultMerge,
        /// skipMergeAllFields or a CONTENTID template. V2-collection entries rebuild CONTENTID and
        /// skip PARENT_GUID and EXCH_DATA_GUID. EXCHANGE_CLOUD_GCC has entries only for non-user
        /// mailboxes on the V1 schema.
        /// </summary>
        private static Dictionary<MergeReqInfo, ImportIndexHandler.MergeDetailsInfo> mergeDetails = new Dictionary<MergeReqInfo, ImportIndexHandler.MergeDetailsInfo>(new MergeInfoComparer())
        {
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, true, SchemaVersionConsts.SchemaVersion_V1,AppCollectionVersion.AppCollectionVersion_V1),
                new ImportIndexHandler.MergeDetailsInfo{ defaultMerge = true}
            },
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, false, SchemaVersionConsts.SchemaVersion_V1,AppCollectionVersion.AppCollectionVersion_V1),
                new ImportIndexHandler.MergeDetailsInfo{ skipMergeAllFields = true}
            },
            {GetMergeReqInfo(CloudServerType.EXCHANGE_AZURE_USERMAILBOX, true, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V1),
                new ImportIndexHandler.MergeDetailsInfo{ skipMergeAllFields = true}
            },
            {GetMergeReqInfo(CloudServerType.EXCHANGE_AZURE_USERMAILBOX, false, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V1),
                new ImportIndexHandler.MergeDetailsInfo{ skipMergeAllFields = true}
            },
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, true, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V1),
                new ImportIndexHandler.MergeDetailsInfo{ skipMergeAllFields = true}
            },
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, false, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V1),
                new ImportIndexHandler.MergeDetailsInfo{ skipMergeAllFields = true}
            },
            {GetMergeReqInfo(CloudServerType.EXCHANGE_CLOUD_GCC, false, SchemaVersionConsts.SchemaVersion_V1,AppCollectionVersion.AppCollectionVersion_V1),
                new ImportIndexHandler.MergeDetailsInfo{  customMergeFields = new Dictionary<string, string> { { "CONTENTID", MergeFormatString("CV_TURBO_GUID") } } }
            },
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, true, SchemaVersionConsts.SchemaVersion_V1, AppCollectionVersion.AppCollectionVersion_V2),
                new ImportIndexHandler.MergeDetailsInfo{ customMergeFields = new Dictionary<string, string> { { "CONTENTID", GetContentIdMergeFormat(true) } } }
            },
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, false, SchemaVersionConsts.SchemaVersion_V1, AppCollectionVersion.AppCollectionVersion_V2),
                new ImportIndexHandler.MergeDetailsInfo{ customMergeFields = new Dictionary<string, string> { { "CONTENTID", GetContentIdMergeFormat(false) } },
                    skipMergeFields = new List<string>{ "PARENT_GUID", "EXCH_DATA_GUID" } }
            },
            {GetMergeReqInfo(CloudServerType.EXCHANGE_AZURE_USERMAILBOX, true, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V2),
                new ImportIndexHandler.MergeDetailsInfo{ customMergeFields = new Dictionary<string, string> { { "CONTENTID", GetStandardContentIdMergeFormat() } },
                    skipMergeFields = new List<string>{ "PARENT_GUID", "EXCH_DATA_GUID" } }
            },
            {GetMergeReqInfo(CloudServerType.EXCHANGE_AZURE_USERMAILBOX, false, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V2),
                new ImportIndexHandler.MergeDetailsInfo{ customMergeFields = new Dictionary<string, string> { { "CONTENTID", GetStandardContentIdMergeFormat() } },
                    skipMergeFields = new List<string>{ "PARENT_GUID", "EXCH_DATA_GUID" } }
            },
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, true, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V2),
                new ImportIndexHandler.MergeDetailsInfo{ customMergeFields = new Dictionary<string, string> { { "CONTENTID", GetStandardContentIdMergeFormat() } },
                    skipMergeFields = new List<string>{ "PARENT_GUID", "EXCH_DATA_GUID" } }
            },
            {GetMergeReqInfo(CloudServerType.APPAWARE_EXCHANGE, false, SchemaVersionConsts.SchemaVersion_V2, AppCollectionVersion.AppCollectionVersion_V2),
                new ImportIndexHandler.MergeDetailsInfo{ customMergeFields = new Dictionary<string, string> { { "CONTENTID", GetStandardContentIdMergeFormat()} },
                    skipMergeFields = new List<string>{ "PARENT_GUID", "EXCH_DATA_GUID" } }
            },
            {GetMergeReqInfo(CloudServerType.EXCHANGE_CLOUD_GCC, false, SchemaVersionConsts.SchemaVersion_V1,AppCollectionVersion.AppCollectionVersion_V2),
                new ImportIndexHandler.MergeDetailsInfo{  customMergeFields = new Dictionary<string, string> { { "CONTENTID", MergeFormatString("BACKUPTIME") + "!" +
                    MergeFormatString("CV_TURBO_GUID") + "_" + MergeFormatString("APPID") } } }
            }
        };

        /// <summary>
        /// Stays false until Initialize sets it, and it feeds the merge lookup key.
        /// </summary>
        protected bool isUserMbx;

        /// <summary>
        /// Static so that the static table initializer can call it to build keys.
        /// </summary>
        protected static MergeReqInfo GetMergeReqInfo(CloudServerType serverType,
            bool userMailbox, SchemaVersionConsts schemaVersion, AppCollectionVersion cmVersion)
        {
            return new MergeReqInfo(serverType, userMailbox, schemaVersion, cmVersion);
        }

        /// <summary>
        /// Joins three MergeFormatString placeholders in the pattern A!B_C. For a user mailbox, A
        /// is CVOWNER, and otherwise it is BACKUPTIME. B is always CONTENTID and C is always APPID.
        /// </summary>
        protected static string GetContentIdMergeFormat(bool userMailbox)
        {
            if (userMailbox)
            {
                return (MergeFormatString("CVOWNER") + "!" + MergeFormatString("CONTENTID") + "_" + MergeFormatString("APPID"));
            }
            return (MergeFormatString("BACKUPTIME") + "!" + MergeFormatString("CONTENTID") + "_" + MergeFormatString("APPID"));
        }

        public ExchangeImportIndexHandler(CVImportIndexReq importReq, bool cloudMode, bool multiNode)
            : base(importReq, cloudMode, multiNode)
        {
        }

        /// <summary>
        /// The flag is set before base.Initialize so that it already holds its final value when
        /// base initialization starts.
        /// </summary>
        protected override void Initialize()
        {
            this.isUserMbx = IsUserMailBox();
            base.Initialize();
        }

        /// <summary>
        /// Opens a new dmClient on every call and asks for the mailbox type of the destination app.
        /// A null result, or any type other than USER, gives false.
        /// </summary>
        protected bool IsUserMailBox()
        {
            bool userMbx = false;
            var db = new dmClient();
            MailboxType? type = db.GetVirtualExchangeMailBoxType(this.importReq.destinationAppId);
            if (type.HasValue && type.Value == MailboxType.USER)
            {
                userMbx = true;
            }
            return userMbx;
        }

        /// <summary>
        /// Index-server sources use mailbox_mapping.ini, and all other sources use
        /// compliance_archiver.ini.
        /// </summary>
        protected override string GetFieldMappingFile()
        {
            if (IsSourceAnIndexServer)
            {
                return "mailbox_mapping.ini";
            }
            return "compliance_archiver.ini";
        }

        protected override ImportIndexHandler.MergeDetailsInfo GetMergeDetailsInfo()
        {
            // Only the first CI server's type takes part in the key, so any other servers in the
            // list do not affect merge selection.
            CIServer server = this.importReq.searchReq.listOfCIServer[0];
            // Example: when IsSourceServerV2Schema is true, schemaVersion is SchemaVersion_V2, and
            // otherwise SchemaVersion_V1.
            SchemaVersionConsts schemaVersion = IsSourceServerV2Schema ? SchemaVersionConsts.SchemaVersion_V2 : SchemaVersionConsts.SchemaVersion_V1;
            var reqInfo = new MergeReqInfo(server.serverType, isUserMbx, schemaVersion, this.destCollectionVersion);
            // Example: APPAWARE_EXCHANGE with a user mailbox, V2 schema and V2 collection matches
            // the entry that uses GetStandardContentIdMergeFormat and skips PARENT_GUID and
            // EXCH_DATA_GUID. EXCHANGE_CLOUD_GCC with a user mailbox has no entry, so it throws
            // here.
            if (!mergeDetails.ContainsKey(reqInfo))
            {
                throw new CustomException(15304,
                    string.Format("Source Subclient [{0}]: Merge parameters are not defined for input ServerType:[{1}], UserMailbox:[{2}] SchemaVersion:[{3}] COllectionVersion:[{4}]",
                        this.sourceAppId, server.serverType, isUserMbx, schemaVersion, destCollectionVersion));
            }
            // Returns the instance held in the static table, not a copy, so changing its fields
            // would affect every later import.
            return mergeDetails[reqInfo];
        }

        #region Helper Classes
        /// <summary>
        /// Lookup key for the merge table. Its fields are public and mutable, and changing one
        /// after the key is stored would change its hash and make the entry unreachable.
        /// </summary>
        protected class MergeReqInfo
        {
            public AppMsg.CloudServerType serverType;
            public bool userMailbox;
            public SchemaVersionConsts schemaVersion;
            public AppCollectionVersion caseManagerVersion;

            public MergeReqInfo(AppMsg.CloudServerType type, bool um, SchemaVersionConsts version, AppCollectionVersion cmVersion)
            {
                serverType = type;
                userMailbox = um;
                schemaVersion = version;
                caseManagerVersion = cmVersion;
            }
        }

        protected class MergeInfoComparer : IEqualityComparer<MergeReqInfo>
        {
            /// <summary>
            /// Hashes the concatenated ToString text of all four fields. Keys that are equal under
            /// Equals give identical strings and so identical hashes.
            /// </summary>
            public int GetHashCode(MergeReqInfo m)
            {
                return ((m.serverType.ToString()) + m.userMailbox.ToString() + m.schemaVersion.ToString() + m.caseManagerVersion.ToString()).GetHashCode();
            }

            /// <summary>
            /// Compares all four fields for equality, the same fields the hash uses, which keeps
            /// Equals and GetHashCode consistent.
            /// </summary>
            public bool Equals(MergeReqInfo m1, MergeReqInfo m2)
            {
                return (m1.serverType == m2.serverType && m1.userMailbox == m2.userMailbox
                    && m1.schemaVersion == m2.schemaVersion && m1.caseManagerVersion == m2.caseManagerVersion);
            }
        }
        #endregion
    }
}
