/*
 * Converts virtual machine items read from an action log into central index requests, adding
 * VM-specific routing and attributes on top of what the base parser produces. SetRequestRoutingKey
 * copies the VM uuid from the command item's routingParams into the request's routing key. The
 * add-item override runs the base step and then copies the turbo guid into the item's versionGuid.
 * VirtualMachineIndexSearchCriteria.SetRoutingKey later reads both of these fields. The name-value
 * overload writes the job and commcell numbers, then each VM and file property whose "is...Set"
 * flag is true, then a numeric data type, and for files two MD5 fingerprints.
 */
using System.Collections.Generic;

using AppMsg;
using DM2WebLib;
using IndexingMsg;
using Pelvevel.InfoRetrieval;
using System.Security.Cryptography;

namespace com.pelvevel.biz.search
{
    public class VMActionLogFileParser : ActionLogFileParser
    {
        /// <summary>
        /// Forwards the four values to the base parser by name and passes null for its remaining
        /// parameter.
        /// </summary>
        public VMActionLogFileParser(int apid, int clientId, string filepath, string destinationPath)
            : base(apid: apid, clientId: clientId, filepath: filepath,
                destinationPath: destinationPath, null)
        {
        }

        /// <summary>
        /// Only the routing key is touched, and it is set only when a non-blank uuid exists, so a
        /// request for an item without routing params keeps the routing key it already had.
        /// </summary>
        public override void SetRequestRoutingKey(IdxCommand idxCommand, ref CVCentralIndexItemReq req)
        {
            VirtualMachineItem vmItem = idxCommand.item.vmItem;
            // The null-conditional chain covers a missing vmItem, missing routingParams or a blank
            // uuid; idxCommand.item itself is not null-checked.
            if (!string.IsNullOrWhiteSpace(vmItem?.routingParams?.vmUuid))
            {
                req.indexingOptions.routingKey = vmItem.routingParams.vmUuid;
            }
        }

        protected override long SetAttributesForAddItem(IdxItem idxitem, ref CVCentralIndexItem cvCentralIndexItem)
        {
            // Runs before SetItemRoutingParams, so a non-blank turbo guid replaces any versionGuid
            // left by the base step; the base return value is not passed on, and this override
            // returns 0.
            base.SetAttributesForAddItem(idxitem, ref cvCentralIndexItem);
            SetItemRoutingParams(idxitem, ref cvCentralIndexItem);
            return 0;
        }

        private void SetItemRoutingParams(IdxItem idxitem, ref CVCentralIndexItem cvCentralIndexItem)
        {
            VirtualMachineItem vmItem = idxitem.vmItem;
            // A null, empty or whitespace turbo guid leaves versionGuid unchanged.
            if (!string.IsNullOrWhiteSpace(vmItem?.routingParams?.turboGuid))
            {
                cvCentralIndexItem.versionGuid = vmItem.routingParams.turboGuid;
            }
        }

        public override void SetAttributesForAddItem(IdxItem idxitem, ref List<NameValueMap> nameValueMaps, ref int datatype)
        {
            // vmItem is dereferenced without a null check here, so callers must supply an item
            // that carries VM data.
            VirtualMachineItem vmItem = idxitem.vmItem;

            // The job and commcell numbers come from inherited fields and are written for every
            // item, before any VM-specific property.
            AddNameValue(ref nameValueMaps, "CIJOBID", jobid.ToString());
            AddNameValue(ref nameValueMaps, "COMMCELLNO", commcellno.ToString());

            if (vmItem.isvsaClientIdSet)
            {
                AddNameValue(ref nameValueMaps, "VSA_CLIENT_ID", vmItem.vsaClientId);
            }

            if (vmItem.isvsaAppIdSet)
            {
                AddNameValue(ref nameValueMaps, "VSA_APPLICATION_ID", vmItem.vsaAppId);
            }

            if (vmItem.isvmClientIdSet)
            {
                AddNameValue(ref nameValueMaps, "CLIENTID", vmItem.vmClientId);
            }

            // Unlike its neighbours, the client name is gated on being non-empty rather than on a
            // "Set" flag.
            if(!string.IsNullOrEmpty(vmItem.vmClientName))
            {
                AddNameValue(ref nameValueMaps, "CLIENTNAME", vmItem.vmClientName);
            }

            if (vmItem.isvmAppIdSet)
            {
                AddNameValue(ref nameValueMaps, "APPID", vmItem.vmAppId);
            }

            if (vmItem.isvmNameSet)
            {
                AddNameValue(ref nameValueMaps, "VM_NAME", vmItem.vmName);
            }

            if (vmItem.isvmUuidSet)
            {
                AddNameValue(ref nameValueMaps, "VM_UUID", vmItem.vmUuid);
            }

            if (vmItem.isvmVersionSet)
            {
                AddNameValue(ref nameValueMaps, "VM_VERSION", vmItem.vmVersion);
            }

            if (vmItem.isvmGuestOSNameSet)
            {
                AddNameValue(ref nameValueMaps, "VM_OPERATING_SYSTEM", vmItem.vmGuestOSName);
            }

            if (vmItem.isvmShapeSet)
            {
                AddNameValue(ref nameValueMaps, "VM_SHAPE", vmItem.vmShape);
            }

            if (vmItem.isvmToolsVersionSet)
            {
                AddNameValue(ref nameValueMaps, "VM_TOOLS_VERSION", vmItem.vmToolsVersion);
            }

            if(vmItem.isvmProvisionedSizeInBytesSet)
            {
                AddNameValue(ref nameValueMaps, "VM_PROVISIONED_SIZE_IN_BYTES", vmItem.vmProvisionedSizeInBytes);
            }

            if (vmItem.isvmUsedSizeInBytesSet)
            {
                AddNameValue(ref nameValueMaps, "VM_USED_SIZE_IN_BYTES", vmItem.vmUsedSizeInBytes);
            }

            if (vmItem.isvmGuestSizeInBytesSet)
            {
                AddNameValue(ref nameValueMaps, "VM_GUEST_SIZE_IN_BYTES", vmItem.vmGuestSizeInBytes);
            }

            if (vmItem.isvmHostSet)
            {
                AddNameValue(ref nameValueMaps, "VM_HOST", vmItem.vmHost);
            }

            if (vmItem.isvmHostVersionSet)
            {
                AddNameValue(ref nameValueMaps, "VM_HOST_VERSION", vmItem.vmHostVersion);
            }

            if(vmItem.isvmClusterSet)
            {
                AddNameValue(ref nameValueMaps, "VM_CLUSTER", vmItem.vmCluster);
            }

            if(vmItem.isvmDataCenterSet)
            {
                AddNameValue(ref nameValueMaps, "VM_DATACENTER", vmItem.vmDataCenter);
            }

            if (vmItem.isvmHypervisorSet)
            {
                AddNameValue(ref nameValueMaps, "VM_HYPERVISOR", vmItem.vmHypervisor);
            }

            // The default is VM_DATA_INDEXING; it becomes VM_DATA_FOLDER only when the folder flag
            // is both set and true. For example, isFolder true with isisFolderSet false still
            // yields the indexing type.
            Pelvevel.InfoRetrieval.Constants.DataTypeEnum dataType = Pelvevel.InfoRetrieval.Constants.DataTypeEnum.VM_DATA_INDEXING;
            
            //  Only folders will have this property
            if (vmItem.isisFolderSet && vmItem.isFolder)
            {
                dataType = Pelvevel.InfoRetrieval.Constants.DataTypeEnum.VM_DATA_FOLDER;
            }

            // Stored as the enum's integer value in text form, not its name.
            AddNameValue(ref nameValueMaps, "DATA_TYPE", ((int)dataType).ToString());

            if(vmItem.isfileNameSet)
            {
                AddNameValue(ref nameValueMaps, "FILE_NAME", vmItem.fileName);
            }

            if(vmItem.isfilePathSet)
            {
                AddNameValue(ref nameValueMaps, "CI_URL", vmItem.filePath);
            }

            if(vmItem.isfileExtensionSet)
            {
                AddNameValue(ref nameValueMaps, "EXT_NAME", vmItem.fileExtension);
            }

            // HIDDEN is written only for hidden items, so when present its value is always the
            // text of true.
            if (vmItem.isisHiddenSet && vmItem.isHidden)
            {
                AddNameValue(ref nameValueMaps, "HIDDEN", vmItem.isHidden.ToString());
            }

            if (vmItem.isfileCvObjectGuidSet)
            {
                AddNameValue(ref nameValueMaps, "CV_OBJECT_GUID", vmItem.fileCvObjectGuid);
            }

            if (vmItem.isfileContentIdSet)
            {
                AddNameValue(ref nameValueMaps, "CONTENTID", vmItem.fileContentId);
            }

            if (vmItem.isfileTurboGuidSet)
            {
                AddNameValue(ref nameValueMaps, "CV_TURBO_GUID", vmItem.fileTurboGuid);
            }

            if (vmItem.isfileParentGuidSet)
            {
                AddNameValue(ref nameValueMaps, "PARENT_GUID", vmItem.fileParentGuid);
            }

            if (vmItem.isfileSizeSet)
            {
                // The raw fileSize is written as-is under SIZEINKB; this method does not convert
                // units.
                AddNameValue(ref nameValueMaps, "SIZEINKB", vmItem.fileSize.ToString());
                
            }

            if (vmItem.isfileCreatedTimeSet)
            {
                AddNameValue(ref nameValueMaps, "FILE_CREATEDTIME", vmItem.fileCreatedTime);
            }

            if (vmItem.isfileModifiedTimeSet)
            {
                AddNameValue(ref nameValueMaps, "MODIFIEDTIME", vmItem.fileModifiedTime);
            }

            if (vmItem.isfileAccessTimeSet)
            {
                AddNameValue(ref nameValueMaps, "FILE_ACCESSEDTIME", vmItem.fileAccessTime);
            }

            if (vmItem.isfileBackupStartTimeSet)
            {
                AddNameValue(ref nameValueMaps, "BACKUPTIME", vmItem.fileBackupStartTime);
            }

            if (vmItem.isfileOwnerNameSet)
            {
                AddNameValue(ref nameValueMaps, "OwnerName", vmItem.fileOwnerName);
            }

            if(vmItem.isvmAfileIdSet)
            {
                AddNameValue(ref nameValueMaps, "AFILEID", vmItem.vmAfileId.ToString());
            }

            if(vmItem.isvmBackupJobIdSet)
            {
                AddNameValue(ref nameValueMaps, "JOBID", vmItem.vmBackupJobId);
            }

            if(vmItem.isappTypeSet)
            {
                AddNameValue(ref nameValueMaps, "APPTYPE", vmItem.appType.ToString());
            }

            // This branch tests isFolder alone, without isisFolderSet, so the IsFile/IsFolder
            // marker can disagree with DATA_TYPE when the flag is unset.
            if (!vmItem.isFolder)
            {
                // Joins name, size and modified time with commas; for name "a.txt", size 12 and
                // time "T1" the input is "a.txt,12,T1". Unset fields format as their defaults, and
                // a null name becomes empty.
                string vmFileNameModifiedTimeSizeHashStr = string.Format("{0},{1},{2}", vmItem.fileName, vmItem.fileSize, vmItem.fileModifiedTime);
                AddNameValue(ref nameValueMaps, "FileNameModifiedTimeSizeHash", GetMD5Hash(vmFileNameModifiedTimeSizeHashStr));

                string vmFileNameModifiedTimeHashStr = string.Format("{0},{1}", vmItem.fileName, vmItem.fileModifiedTime);
                // This second fingerprint leaves out the size, so two versions with the same name
                // and modified time but different sizes share this hash while their first hashes
                // differ.
                AddNameValue(ref nameValueMaps, "FileNameModifiedTimeHash", GetMD5Hash(vmFileNameModifiedTimeHashStr));

                // Exactly one of IsFile or IsFolder is added for each item, always with the value
                // "1".
                AddNameValue(ref nameValueMaps, "IsFile", 1.ToString());
            }
            else
            {
                AddNameValue(ref nameValueMaps, "IsFolder", 1.ToString());
            }
        }   
    }
}
