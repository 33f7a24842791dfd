// Stand-in for the management server's tagging; its licence is never valid here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dmTagging
    {
        public static dmTagging instance()
        {
            return new dmTagging();
        }

        public static dmTagging getInstance()
        {
            return new dmTagging();
        }

        /// <summary>No tagging licence is installed on the stand-in: always false, and nothing sets it.</summary>
        public bool IsTaggingLicenseValid()
        {
            return false;
        }

        /// <summary>True when the cached count still equals the number of tags; the count is brought up to date.</summary>
        public bool IsTagsCacheValid(ref int cachedTagCount)
        {
            int count = WebDbStore.Select("tag").Count;
            bool valid = count == cachedTagCount;
            cachedTagCount = count;
            return valid;
        }

        public List<string> getBlacklistedTagIDList()
        {
            return WebDbStore.Select("tag", "blacklisted", 1).Select(t => WebDbStore.Str(t, "tagId")).ToList();
        }

        private const int NoLicence = 3504;
        private const string NoLicenceMessage = "Operation failed because valid Tagging license not available on Server.";

        /// <summary>Tags are read only under a tagging licence, which the stand-in never has: the answer carries error 3504.</summary>
        public object getTagInfo(DM2ContentIndexingMsg.GetTagsReq req, bool forUser = false)
        {
            return new DM2ContentIndexingMsg.GetTagsResp { errList = new List<DM2ContentIndexingMsg.Error> { new DM2ContentIndexingMsg.Error { errorCode = NoLicence, errLogMessage = NoLicenceMessage } } };
        }

        public object getTagInfo(DM2ContentIndexingDataContract.GetTagsReq req)
        {
            return new DM2ContentIndexingDataContract.GetTagsResp { errList = new List<DM2ContentIndexingDataContract.Error> { new DM2ContentIndexingDataContract.Error { errorCode = NoLicence, errLogMessage = NoLicenceMessage } } };
        }

        public DM2ContentIndexingDataContract.TagOperationResp SaveTag(DM2ContentIndexingDataContract.TagOperationReq req)
        {
            return new DM2ContentIndexingDataContract.TagOperationResp { errList = new List<DM2ContentIndexingDataContract.Error> { new DM2ContentIndexingDataContract.Error { errorCode = NoLicence, errLogMessage = NoLicenceMessage } } };
        }

        public object ModifyTag(object req)
        {
            return new CVGuiDataContract.GenericResp { errorCode = NoLicence, errorMessage = NoLicenceMessage };
        }

        public bool AddTagsOnAllItems(string containerGuid, string userGuid, System.Collections.ArrayList tags, bool syncWithCI, int cloudId, bool forceSync)
        {
            return IsTaggingLicenseValid();
        }

        public bool RemoveTagsOnAllItems(string containerGuid, string userGuid, System.Collections.ArrayList tags, bool syncWithCI, int cloudId, bool forceSync)
        {
            return IsTaggingLicenseValid();
        }

        public bool AddTagsOnSelectedItems(string containerGuid, string userGuid, string itemsFile, System.Collections.ArrayList tags, bool syncWithCI, int cloudId, bool forceSync)
        {
            return IsTaggingLicenseValid();
        }

        public bool RemoveTagsOnSelectedItems(string containerGuid, string userGuid, string itemsFile, System.Collections.ArrayList tags, bool syncWithCI, int cloudId, bool forceSync)
        {
            return IsTaggingLicenseValid();
        }

        /// <summary>The retention rules of an Exchange retention tag (retentionTag rows: tagGuid, name, value).</summary>
        public AppMsg.NameValueMapArray getExchangeRetentionTagsInfo(string tagGuid)
        {
            return new AppMsg.NameValueMapArray
            {
                nameValues = WebDbStore.Select("retentionTag", "tagGuid", tagGuid).Select(r => new AppMsg.NameValueMap { name = WebDbStore.Str(r, "name"), value = WebDbStore.Str(r, "value") }).ToList()
            };
        }

        /// <summary>The server gathers retention tags from Exchange here; the stand-in's retentionTag rows come seeded from stubs/data.</summary>
        public void populateAllExchangeRetentionTagsDetails()
        {
        }
    }
}
