/*
 * Turns Azure AD objects into flat name/value attribute lists for a central index. For an added
 * item, SetAttributesForAddItem writes the shared fields first: GUIDs, size, data type, times and
 * status. It then checks the object's AD metadata and sends it, by object type, to one private
 * helper that adds that type's own fields. The CISTATE pair is added last, after a recycle-bin
 * check may have switched it to deleted. A deleted item gets no full attribute list:
 * SetAttributesForDelItem fills an old-properties set and a custom-properties set on the central
 * index item. The three afile-info hooks do nothing and return 0.
 */
using System;
using System.Collections.Generic;
using DM2WebLib;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Subclass of ActionLogFileParser that overrides its item hooks for Azure AD data. It reads AD
    /// fields from the azureADDataV2 part of each item's metadata and adds its own pairs through
    /// the base helpers AddNameValue and AddMultiValueField.
    /// </summary>
    public class AzureADActionLogParser : ActionLogFileParser
    {
        /// <summary>
        /// All four arguments go straight to the base constructor, with null passed as its fifth
        /// parameter; the class keeps no state of its own.
        /// </summary>
        public AzureADActionLogParser(int apid, int clientId, string filepath, string destinationPath) : base(apid, clientId, filepath, destinationPath, null) { }

        /// <summary>
        /// Always false, so any base-class step that depends on this flag is off for Azure AD
        /// action logs.
        /// </summary>
        protected override bool ProcessAfileInfoCmd
        {
            get { return false; }
        }

        /// <summary>
        /// Always false; no condition or item state can change this value.
        /// </summary>
        protected override bool NoCommitOnOperationChange
        {
            get { return false; }
        }

        /// <summary>
        /// Returns 0 and never touches cvCentralIdxItem, so the ref item comes back exactly as the
        /// caller passed it.
        /// </summary>
        protected override long SetAttributesForAddAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 and does nothing, like the add hook above; the ref item is not changed.
        /// </summary>
        protected override long SetAttributesForUpdateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return 0;
        }

        /// <summary>
        /// Returns 0 and does nothing; system-state updates add no Azure AD attributes.
        /// </summary>
        protected override long SetAttributesForUpdateSysStateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return 0;
        }

        /// <summary>
        /// Builds two property sets. oldProperties holds AD_ID, taken from fsItem.objectGuid, and a
        /// CISTATE of CI_STATE_SUCCESS_EDGE. customProperties holds the new values: CISTATE
        /// deleted, plus DATE_DELETED when AD metadata is present. Example: with no metaData,
        /// customProperties holds only CISTATE. Always returns 0.
        /// </summary>
        protected override long SetAttributesForDelItem(IndexingMsg.IdxItem item, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            IndexingMsg.FSItem fsItem = item.fsItem;
            List<AppMsg.NameValueMap> oldMaps = new List<AppMsg.NameValueMap>();
            AddNameValue(ref oldMaps, "AD_ID", fsItem.objectGuid);
            AddNameValue(ref oldMaps, "CISTATE", Constants.CI_STATE_SUCCESS_EDGE);
            cvCentralIdxItem.oldProperties = new AppMsg.NameValueMaps { nameValues = oldMaps };

            // The customProperties container is created here, but its nameValues list is attached
            // only at the end, after both pairs have been added.
            cvCentralIdxItem.customProperties = new AppMsg.NameValueMaps();
            List<AppMsg.NameValueMap> custMaps = new List<AppMsg.NameValueMap>();
            // The null-conditional means missing metaData just skips DATE_DELETED. commonData
            // itself is not checked, though, so adData with a null commonData throws at the next
            // line.
            IdxMetadataMsg.AzureADDataV2 adData = item.metaData?.azureADDataV2;
            if (adData != null)
            {
                // deletedTime is written as its plain ToString text, with no date formatting. An
                // item whose deletedTime is 0 still gets DATE_DELETED "0" here, unlike the add
                // path, which checks for a value above 0.
                AddNameValue(ref custMaps, "DATE_DELETED", adData.commonData.deletedTime.ToString());
            }

            // Only need to set the DELETED STATUS in this case of AD object deletion
            AddNameValue(ref custMaps, "CISTATE", Constants.CI_STATE_DELETED);
            cvCentralIdxItem.customProperties.nameValues = custMaps;

            return 0;
        }

        /// <summary>
        /// Validity depends only on the file-offset check of fsItem. AD metadata is not examined,
        /// so an item without it passes here and only fails later, with CustomException 1001, in
        /// SetAttributesForAddItem.
        /// </summary>
        protected override bool IsValidItem(IndexingMsg.IdxItem idxItem)
        {
            IndexingMsg.FSItem fsItem = idxItem.fsItem;
            return IsValidAFileOffset(fsItem);
        }

        /// <summary>
        /// Populates attributes for Active Directory objects for Add item
        /// </summary>
        /// <param name="idxitem"></param>
        /// <param name="nameValueMaps"></param>
        public override void SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps, ref int datatype)
        {
            // Pairs are appended in order to the caller's list, and datatype is ref, so both the
            // list and any change to datatype are visible to the caller. If an exception is thrown
            // partway, the pairs already added stay in the list.
            IndexingMsg.FSItem fsitem = idxitem.fsItem;

            // CONTENTID uses the lowercased versionGuid after formatting by criteria.FormatGuid.
            // CV_TURBO_GUID keeps the raw versionGuid with its original case. A null versionGuid
            // or parentGuid throws here, because ToLower is called on it.
            AddNameValue(ref nameValueMaps, "CONTENTID", criteria.FormatGuid(fsitem.versionGuid.ToLower(), true, null));
            AddNameValue(ref nameValueMaps, "CV_TURBO_GUID", fsitem.versionGuid);
            AddNameValue(ref nameValueMaps, "PARENT_GUID", fsitem.parentGuid.ToLower());
            AddNameValue(ref nameValueMaps, "CI_URL", fsitem.path);

            // SIZEINKB is written only when the FFL_DELETED bit is clear. The raw size is written
            // as it stands, with no unit conversion in this code.
            if ((fsitem.flags & (uint)IndexingMsg.IdxFileFlags.FFL_DELETED) == 0) // Not deleted
                AddNameValue(ref nameValueMaps, "SIZEINKB", fsitem.size.ToString());

            // Update datatype to ITEM_DELETED for delete item so that it's not indexed as a content item to ES
            if ((fsitem.flags & (uint)IndexingMsg.IdxFileFlags.FFL_DELETED) > 0) // Deleted
                datatype = 4;

            // DATA_TYPE is written after any change to 4. Example: FFL_DELETED is set and the
            // caller passed 1. Then DATA_TYPE is "4", SIZEINKB is left out, CI_STATUS becomes "1",
            // and the datatype == 1 null-payload check below is skipped.
            AddNameValue(ref nameValueMaps, "DATA_TYPE", datatype.ToString());

            // MODIFIEDTIME is left out when the value is 0 or negative, so an unset time is never
            // indexed as a real timestamp.
            if (fsitem.modifiedtime > 0)
                AddNameValue(ref nameValueMaps, "MODIFIEDTIME", fsitem.modifiedtime.ToString());

            // BACKUPTIME and DATE_ADDED both come from backupTime, so they always hold the same
            // value.
            AddNameValue(ref nameValueMaps, "BACKUPTIME", fsitem.backupTime.ToString());
            AddNameValue(ref nameValueMaps, "DATE_ADDED", fsitem.backupTime.ToString());
            
            // Runs the base-class property step after the shared fields and before the status
            // fields; its position keeps that order in the list.
            SetCaltanoPropsForAddItem(idxitem, ref nameValueMaps);

            // CI_STATUS is "1" only when datatype is 4 (a deleted item) and "0" for every other
            // data type.
            int ciStatus = 0;
            if (datatype == 4)
                ciStatus = 1;

            AddNameValue(ref nameValueMaps, "CI_STATUS", ciStatus.ToString());
            // Holds the CISTATE value until the end of the method, so exactly one CISTATE pair is
            // added, and only on paths that don't throw. Its default is success edge; only a
            // positive deletedTime changes it.
            string cistate = Constants.CI_STATE_SUCCESS_EDGE;

            // A null adData, or null metaData, goes to the else branch and throws. By then the
            // GUID, size, time and status pairs are already in the list.
            IdxMetadataMsg.AzureADDataV2 adData = idxitem.metaData?.azureADDataV2;
            if (adData != null)
            {
                // aad holds the same value as adData, taken again from the same path, so it cannot
                // be null inside this branch.
                IdxMetadataMsg.AzureADDataV2 aad = idxitem.metaData?.azureADDataV2;
                // The object type is written as its integer value, not its enum name.
                AddNameValue(ref nameValueMaps, "AD_OBJECT_TYPE", ((int)aad.objType).ToString());
                AddNameValue(ref nameValueMaps, "AD_ID", aad.commonData.id);
                AddNameValue(ref nameValueMaps, "AD_DISPLAYNAME", aad.commonData.displayName);
                AddNameValue(ref nameValueMaps, "AD_CONTENTHASH", aad.commonData.contenthash);
                // AD_FLAGS is written only when flags is above 0, so an object with no flags has
                // no AD_FLAGS pair at all.
                if (aad.commonData.flags > 0)
                    AddNameValue(ref nameValueMaps, "AD_FLAGS", ((int)aad.commonData.flags).ToString());

                // Check if the AD data object is not null
                if (datatype == 1 && (
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectUser && aad.userData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectGroup && aad.groupData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectDomain && aad.domainData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectTenant && aad.tenantData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectApplication && aad.applicationData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectServicePrincipal && aad.servicePrincipalData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectDirectoryRoles && aad.dirRolesData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectDirectoryRoleTemplate && aad.dirRoleTemplateData == null) ||
                    (aad.objType == IdxMetadataMsg.AzureADObjectType.AzureADObjectSubscribedSKU && aad.subscribedSKUData == null)
                    ))
                    throw new CustomException(1001, $"Data is null for Active Directory objectType " +
                                              $"{aad.objType} and versionGuid: {fsitem.versionGuid}");

                // For datatype 1, the check above has already thrown if the type's payload is
                // null. For any other datatype, such as 4, a missing payload passes through; the
                // null guard in each case then skips the helper, and only the shared AD fields are
                // written.
                switch (aad.objType)
                {
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectUser:
                        if (aad.userData != null)   SetAttributesForAddUser(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectGroup:
                        if (aad.groupData != null)  SetAttributesForAddGroup(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectDomain:
                        if (aad.domainData != null) SetAttributesForAddDomain(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectTenant:
                        if (aad.tenantData != null) SetAttributesForAddTenant(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectApplication:
                        if (aad.applicationData != null) SetAttributesForAddApplication(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectServicePrincipal:
                        if (aad.servicePrincipalData != null) SetAttributesForAddServicePrincipal(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectDirectoryRoles:
                        if (aad.dirRolesData != null) SetAttributesForAddDirectoryRoles(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectDirectoryRoleTemplate:
                        if (aad.dirRoleTemplateData != null) SetAttributesForAddDirRoleTemplate(aad, ref nameValueMaps);
                        break;
                    case IdxMetadataMsg.AzureADObjectType.AzureADObjectSubscribedSKU:
                        if (aad.subscribedSKUData != null) SetAttributesForAddSubscribedSKU(aad, ref nameValueMaps);
                        break;
                    default:
                        // An object type outside the nine handled cases throws whatever the
                        // datatype, including for deleted items, so no CISTATE pair is added for
                        // it.
                        throw new CustomException(1001, $"Unsupported AzureAD ObjectType [{aad.objType}]");
                }
                // With commonData null, the lifted comparison is false. A deletedTime of 0 or less
                // is also false, and CISTATE stays success edge. The FFL_DELETED flag alone never
                // makes CISTATE deleted; only a positive deletedTime does.
                if (aad != null && aad.commonData?.deletedTime > 0)
                {
                    IndexBatchLogger.Logger.DebugLvl("AzureADActionLogParser:SetAttributesForAddItem", 3,
                        $"Setting itemState as source deleted as this document [{idxitem.fsItem.versionGuid}] is a recycle bin item");
                    cistate = Constants.CI_STATE_DELETED;
                    AddNameValue(ref nameValueMaps, "DATE_DELETED", aad.commonData.deletedTime.ToString());
                }
            }
            else
            {
                // Reached when the item has no azureADDataV2 metadata; it uses the same error
                // code, 1001, as the null-payload and unsupported-type errors.
                throw new CustomException(1001, $"Active directory object is null");
            }
            // Appended last, after the type helper and the recycle-bin check, so it carries the
            // final value chosen above.
            AddNameValue(ref nameValueMaps, "CISTATE", cistate);
        }

        /// <summary>
        /// Set attributes for AD user object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddUser(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Relies on the caller's null check on userData: with a null userData, the next line
            // throws. The cast to int? writes sourceType as a number rather than a name.
            IdxMetadataMsg.AzureADUserData aadUser = adData?.userData;
            AddNameValue(ref nameValueMaps, "AD_SOURCE_TYPE", ((int?)aadUser.sourceType).ToString());
            // accountEnabled is written with the default bool text "True" or "False". The
            // service-principal helper lowercases the same ACCOUNT_ENABLED key, so the case of
            // this value depends on the object type.
            AddNameValue(ref nameValueMaps, "ACCOUNT_ENABLED", aadUser.accountEnabled.ToString());
            // List-valued fields go through AddMultiValueField rather than AddNameValue, so each
            // list is handled by that base helper instead of one ToString call.
            AddMultiValueField(ref nameValueMaps, "AD_BUSINESS_PHONES", aadUser.businessPhones);
            AddNameValue(ref nameValueMaps, "AD_CITY", aadUser.city);
            AddNameValue(ref nameValueMaps, "AD_COMPANY_NAME", aadUser.companyName);
            AddNameValue(ref nameValueMaps, "AD_COUNTRY", aadUser.country);
            AddNameValue(ref nameValueMaps, "AD_DEPARTMENT", aadUser.department);
            AddNameValue(ref nameValueMaps, "AD_GIVENNAME", aadUser.givenName);
            AddNameValue(ref nameValueMaps, "AD_JOBTITLE", aadUser.jobTitle);
            // Mail and mail nickname come from commonData, not from userData; the group helper
            // reads the same two fields.
            AddNameValue(ref nameValueMaps, "AD_MAIL", adData.commonData.mail);
            AddNameValue(ref nameValueMaps, "AD_MAILNICKNAME", adData.commonData.mailNickName);
            AddNameValue(ref nameValueMaps, "AD_MOBILEPHONE", aadUser.mobilePhone);
            AddNameValue(ref nameValueMaps, "AD_OFFICELOCATION", aadUser.officeLocation);
            AddNameValue(ref nameValueMaps, "AD_POSTALCODE", aadUser.postalCode);
            AddMultiValueField(ref nameValueMaps, "AD_PROXY_ADDRESSES", aadUser.proxyAddresses);
            AddNameValue(ref nameValueMaps, "AD_STATE", aadUser.state);
            AddNameValue(ref nameValueMaps, "AD_STREET_ADDRESS", aadUser.streetAddress);
            AddNameValue(ref nameValueMaps, "AD_SURNAME", aadUser.surName);
            AddNameValue(ref nameValueMaps, "AD_USER_PRINCIPAL_NAME", aadUser.userPrincipalName);
            AddNameValue(ref nameValueMaps, "AD_USER_TYPE", aadUser.userType);
            AddMultiValueField(ref nameValueMaps, "AD_OWNEDOBJECTS", aadUser.ownedObjects);
        }

        /// <summary>
        /// Set attributes for AD group object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddGroup(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when groupData is not null. The source type is written as a number, in
            // the same way as for users.
            IdxMetadataMsg.AzureADGroupData aadGroup = adData.groupData;
            AddNameValue(ref nameValueMaps, "AD_SOURCE_TYPE", ((int?)aadGroup.sourceType).ToString());
            AddNameValue(ref nameValueMaps, "AD_MAIL", adData.commonData.mail);
            AddNameValue(ref nameValueMaps, "AD_MAILNICKNAME", adData.commonData.mailNickName);
            // createdDateTime is written as its default ToString text, the same as AD_CREATED_TIME
            // for applications.
            AddNameValue(ref nameValueMaps, "AD_CREATED_TIME", aadGroup.createdDateTime.ToString());
            AddNameValue(ref nameValueMaps, "AD_DESCRIPTION", aadGroup.description);
            AddMultiValueField(ref nameValueMaps, "AD_GROUP_TYPES", aadGroup.groupTypes);
            AddNameValue(ref nameValueMaps, "AD_MAIL", adData.commonData.mail);
            AddNameValue(ref nameValueMaps, "AD_MAIL_ENABLED", aadGroup.mailEnabled.ToString());
            AddMultiValueField(ref nameValueMaps, "AD_PROXY_ADDRESSES", aadGroup.proxyAddresses);
            AddNameValue(ref nameValueMaps, "AD_VISIBILITY", aadGroup.visibility);
            AddMultiValueField(ref nameValueMaps, "AD_GROUP_USERS", aadGroup.users);
        }

        /// <summary>
        /// Set attributes for AD domain object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddDomain(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when domainData is not null. The five boolean flags are lowercased, so
            // they are written as "true" or "false".
            IdxMetadataMsg.AzureADDomainData aadDomain = adData.domainData;
            AddNameValue(ref nameValueMaps, "AD_AUTHENTICATION_TYPE", aadDomain.authenticationType);
            AddNameValue(ref nameValueMaps, "AD_AVAILABILITY_STATUS", aadDomain.availabilityStatus);
            AddNameValue(ref nameValueMaps, "AD_IS_ADMIN_MANAGED", aadDomain.isAdminManaged.ToString().ToLower());
            AddNameValue(ref nameValueMaps, "AD_IS_DEFAULT", aadDomain.isDefault.ToString().ToLower());
            AddNameValue(ref nameValueMaps, "AD_IS_INITIAL", aadDomain.isInitial.ToString().ToLower());
            AddNameValue(ref nameValueMaps, "AD_IS_ROOT", aadDomain.isRoot.ToString().ToLower());
            AddNameValue(ref nameValueMaps, "AD_IS_VERIFIED", aadDomain.isVerified.ToString().ToLower());
            AddMultiValueField(ref nameValueMaps, "AD_SUPPORTED_SERVICES", aadDomain.supportedServices);
        }

        /// <summary>
        /// Set attributes for AD tenant object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddTenant(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when tenantData is not null. Several keys are shared with users, such as
            // AD_CITY, AD_POSTALCODE and AD_STATE, so a search on them can match both users and
            // tenants. The tenant's street field goes under the user key AD_STREET_ADDRESS.
            IdxMetadataMsg.AzureADTenantData aadTenant = adData.tenantData;
            AddMultiValueField(ref nameValueMaps, "AD_BUSINESS_PHONES", aadTenant.businessPhones);
            AddNameValue(ref nameValueMaps, "AD_CITY", aadTenant.city);
            // lastDirSyncTime is passed as it stands, with no ToString or date formatting, unlike
            // the created-time fields of groups and applications.
            AddNameValue(ref nameValueMaps, "AD_LAST_DIR_SYNC_TIME", aadTenant.lastDirSyncTime);
            AddNameValue(ref nameValueMaps, "AD_COUNTRY", aadTenant.country);
            AddNameValue(ref nameValueMaps, "AD_COUNTRY_LETTER_CODE", aadTenant.countryLetterCode);
            AddNameValue(ref nameValueMaps, "AD_DIR_SYNC_ENABLED", aadTenant.dirSyncEnabled.ToString());
            AddMultiValueField(ref nameValueMaps, "AD_MKT_NOTIFY_MAILS", aadTenant.mktNotificationMails);
            AddNameValue(ref nameValueMaps, "AD_TENANT_OBJECT_TYPE", aadTenant.objectType);
            AddNameValue(ref nameValueMaps, "AD_POSTALCODE", aadTenant.postalCode);
            AddNameValue(ref nameValueMaps, "AD_PREFER_LANG", aadTenant.preferredLanguage);
            AddMultiValueField(ref nameValueMaps, "AD_SEC_NOTIFY_MAILS", aadTenant.secNotificationMails);
            AddMultiValueField(ref nameValueMaps, "AD_SEC_NOTIFY_PHONES", aadTenant.secNotificationPhones);
            AddNameValue(ref nameValueMaps, "AD_STATE", aadTenant.state);
            AddNameValue(ref nameValueMaps, "AD_STREET_ADDRESS", aadTenant.street);
            AddMultiValueField(ref nameValueMaps, "AD_TECH_NOTIFY_MAILS", aadTenant.techNotificationMails);
            AddNameValue(ref nameValueMaps, "AD_TELEPHONE_NR", aadTenant.telephoneNr);
        }

        /// <summary>
        /// Set attributes for AD application object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddApplication(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when applicationData is not null. AD_AZURE_APP_ID is also written by the
            // service-principal helper, so an application and its service principal can share that
            // value.
            IdxMetadataMsg.AzureADApplicationData aadApp = adData.applicationData;
            AddNameValue(ref nameValueMaps, "AD_AZURE_APP_ID", aadApp.applicationId);
            AddNameValue(ref nameValueMaps, "AD_CREATED_TIME", aadApp.createdDateTime.ToString());
            AddMultiValueField(ref nameValueMaps, "AD_IDENTIFIER_URIS", aadApp.identifiierUris);
            AddMultiValueField(ref nameValueMaps, "AD_REDIRECT_URIS", aadApp.redirectUris);
            AddNameValue(ref nameValueMaps, "AD_HOME_PAGE_URL", aadApp.homePageUrl);
            AddNameValue(ref nameValueMaps, "AD_LOGOUT_URL", aadApp.logoutUrl);
            AddNameValue(ref nameValueMaps, "AD_SUPPORTED_ACCTTYPE", aadApp.supportedTypes);
            AddMultiValueField(ref nameValueMaps, "AD_TAGS", aadApp.tags);
        }

        /// <summary>
        /// Set attributes for AD service principal object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddServicePrincipal(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when servicePrincipalData is not null. Unlike the user helper,
            // ACCOUNT_ENABLED is lowercased here.
            IdxMetadataMsg.AzureADServicePrincipalData aadServicePrincipal = adData.servicePrincipalData;
            AddNameValue(ref nameValueMaps, "AD_AZURE_APP_ID", aadServicePrincipal.applicationId);
            AddNameValue(ref nameValueMaps, "AD_AZURE_APP_DISPLAY_NAME", aadServicePrincipal.appDisplayName);
            AddNameValue(ref nameValueMaps, "ACCOUNT_ENABLED", aadServicePrincipal.accountEnabled.ToString().ToLower());
            AddNameValue(ref nameValueMaps, "AD_APP_OWNER_ORGID", aadServicePrincipal.appOwnerOrgId);
            AddNameValue(ref nameValueMaps, "AD_HOME_PAGE_URL", aadServicePrincipal.homePageUrl);
            AddMultiValueField(ref nameValueMaps, "AD_REPLY_URLS", aadServicePrincipal.replyUrls);
            AddNameValue(ref nameValueMaps, "AD_PUBLISHER_NAME", aadServicePrincipal.publisherName);
            AddMultiValueField(ref nameValueMaps, "AD_SERVICE_PRINCIPAL_NAMES", aadServicePrincipal.servicePrincipalNames);
            AddMultiValueField(ref nameValueMaps, "AD_TAGS", aadServicePrincipal.tags);
        }

        /// <summary>
        /// Set attributes for AD directory roles object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddDirectoryRoles(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when dirRolesData is not null. The role's members go into the
            // multi-value field AD_ROLE_MEMBERS.
            IdxMetadataMsg.AzureADDirectoryRolesData aadDirectoryRoles = adData.dirRolesData;
            AddNameValue(ref nameValueMaps, "AD_ROLE_TEMPLATE_ID", aadDirectoryRoles.roleTemplateId);
            AddNameValue(ref nameValueMaps, "AD_DESCRIPTION", aadDirectoryRoles.description);
            AddMultiValueField(ref nameValueMaps, "AD_ROLE_MEMBERS", aadDirectoryRoles.members);
        }

        /// <summary>
        /// Set attributes for AD directory role template object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddDirRoleTemplate(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when dirRoleTemplateData is not null. Only the description is indexed;
            // the template's other data gets no pairs beyond the shared AD fields.
            IdxMetadataMsg.AzureADDirRoleTemplateData aadRoleTemplate = adData.dirRoleTemplateData;
            AddNameValue(ref nameValueMaps, "AD_DESCRIPTION", aadRoleTemplate.description);
        }

        /// <summary>
        /// Set attributes for AD subscribed SKU object
        /// </summary>
        /// <param name="adData"></param>
        /// <param name="nameValueMaps"></param>
        private void SetAttributesForAddSubscribedSKU(IdxMetadataMsg.AzureADDataV2 adData, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            // Called only when subscribedSKUData is not null. capabilityStatus and consumedUnits
            // are converted with ToString, while id, skuPartNr, appliesTo and prepaidUnits are
            // passed as they are.
            IdxMetadataMsg.AzureADSubscribedSKUData aadSKUData = adData.subscribedSKUData;
            AddNameValue(ref nameValueMaps, "AD_CAPABILITY_STATUS", aadSKUData.capabilityStatus.ToString());
            AddNameValue(ref nameValueMaps, "AD_CONSUMED_UNITS", aadSKUData.consumedUnits.ToString());
            AddNameValue(ref nameValueMaps, "AD_SKU_ID", aadSKUData.id);
            AddNameValue(ref nameValueMaps, "AD_SKU_PARTNR", aadSKUData.skuPartNr);
            AddNameValue(ref nameValueMaps, "AD_SKU_APPLIESTO", aadSKUData.appliesTo);
            AddNameValue(ref nameValueMaps, "AD_SKU_PREPAID_UNITS", aadSKUData.prepaidUnits);
        }
    }
}
