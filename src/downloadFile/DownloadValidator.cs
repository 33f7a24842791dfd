/*
 * Decides whether a user may download a Download Center package and returns false unless a check
 * grants access. A user with the download-center admin permission on the destination client passes
 * at once. Anyone else needs the package, fetched with their user GUID, to be found, and then
 * either early-preview access before the valid-from time or normal access once that time has
 * passed. Normal access requires the user to be on the package's visible-to list or the package to
 * be shared with the everyone group. Exceptions are logged and not rethrown.
 */
using com.pelvevel.biz.search;
using pelvevel.utils;
using DM2WebDB;
using EntityType = CvEntitiesMsg.EntityType;
using System;


namespace com.pelvevel.biz.downloadFile
{
    public class DownloadValidator
    {
        /// <summary>
        /// Virtual, so a derived class can replace the whole check.
        /// </summary>
        public virtual bool CanUserDownload(int userId, int packageId)
        {
            // The name starts as an empty string, so the log lines, including the one in the catch
            // block, never format a null name.
            string userName = string.Empty;
            string userGuid = string.Empty;
            string everyOneUserGroupGuid = string.Empty;
            // Default deny: any path that never sets this to true returns false, including an
            // exception thrown before that point.
            bool isDownloadAllowed = false;

            legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "Checking if user ID [{0}] is allowed to download the package with ID: [{1}]", userId, packageId);
            try
            {                
                // The permission is checked against the destination client id. A pass skips the
                // package lookup entirely, so the validity window and visibility rules do not
                // apply to admins.
                if(new dmSecurity().CheckPermissionOnEntity(userId, (int)CvStandard.cvRBACConstants.cv_RBAC_Perm.CV_PERM_DOWNLOADCENTER_ADMIN, CvEntitiesMsg.EntityType.client, WebUtilities.getDestinationClientID(false)))
                {
                    legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_NORMAL, "User # {0} is download center admin and is allowed to download package # {1}", userId, packageId);
                    
                    isDownloadAllowed = true;
                }
                else
                {
                    // The ?? fallbacks keep the GUID and name non-null; an unknown user then
                    // fetches the package with an empty GUID.
                    userGuid = dmSecurity.getUserGuidFromUserId(userId) ?? string.Empty;
                    userName = dmSecurity.getUserName(userGuid) ?? string.Empty;

                    var dc = new SearchImplDownloadCenter();

                    var dcPackage = dc.GetPackageByID(packageId, userGuid);

                    legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "Is DCPackage null?: [{0}] ", dcPackage == null);

                    // A null package leaves the result false and skips all window and visibility
                    // checks.
                    if (dcPackage != null)
                    {
                        bool isPresentOnVisibleTo = dcPackage.isPresentOnVisibleTo;

                        bool isPresentOnEarlyPreview = dcPackage.isPresentOnEarlyPreview;

                        DateTime now = DateTime.UtcNow;

                        // validFrom and validTo count seconds from the 1970 epoch start. For
                        // example, 86400 becomes one day after it. now is UTC, so the comparisons
                        // treat these times as UTC.
                        DateTime validFrom = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(dcPackage.validFrom);

                        DateTime validTo = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(dcPackage.validTo);

                        legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "isPresentOnVisibleTo: [{0}] ", isPresentOnVisibleTo);
                        legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "isPresentOnEarlyPreview: [{0}] ", isPresentOnEarlyPreview);
                        legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "now: [{0}] ", now);
                        legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "validFrom: [{0}] ", validFrom);
                        legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "validTo: [{0}] ", validTo);
                        legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "(validFrom > now && validFrom <= validTo): [{0}] ", validFrom > now && validFrom <= validTo);
                        legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "(validFrom <= now && validFrom <= validTo): [{0}] ", validFrom <= now && validFrom <= validTo);

                        // Early preview grants access only before the window opens: validFrom must
                        // still be in the future and not after validTo. For example, validFrom =
                        // now + 3600 and validTo = now + 7200 gives true.
                        if (isPresentOnEarlyPreview)
                        {
                            isDownloadAllowed = validFrom > now && validFrom <= validTo;
                            
                            legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "Early preview condition met for user [{0}]", userName);
                        }

                        // Reached when early preview did not grant access. Only validFrom is
                        // compared with now; validTo is compared only with validFrom.
                        if (!isDownloadAllowed && validFrom <= now && validFrom <= validTo)
                        {
                            // This flag, computed for the requesting user's GUID by the package
                            // lookup, grants access without checking the everyone group.
                            if (isPresentOnVisibleTo)
                            {    
                                legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "User [{0}] is authorized to download", userName);

                                isDownloadAllowed = true;
                            }                            
                            else
                            {                                
                                legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "Entering block to check everyone user group...");

                                // The ?? fallback means the Equals call below never runs on a null
                                // group GUID.
                                everyOneUserGroupGuid = new dmSecurity().GetCommCellGroupGuid("everyone") ?? string.Empty;

                                // Access is granted if any visible-to entry has the everyone
                                // group's GUID, compared case-insensitively, and is typed as a
                                // user group; a user entry with that GUID does not count.
                                if (dcPackage.visibleTo.Find(userEntity => everyOneUserGroupGuid.Equals(userEntity.guid, StringComparison.InvariantCultureIgnoreCase) &&
                                                                            userEntity.type == EntityType.USER_GROUP) != null)
                                {
                                    legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_DETAILED, "Allowing user [{0}] to download, as the package ID: [{1}], name: [{2}] is shared to everyone and is free to download", userName, packageId, dcPackage.name);
                                    
                                    isDownloadAllowed = true;
                                }
                            }
                        }
                    }
                }

                if (!isDownloadAllowed)
                {
                    legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_INITIAL, "User [{0}] is not authorized to download", userName);
                }
            }
            catch (Exception exe)
            {
                legacy.GlobalInitializer.getLogger().DebugLvl("DownloadValidator:CanUserDownload", logfilelib.ManagedLogger.E_DEBUGLEVEL.E_SEV_INITIAL, "Error occurred checking if the user [{0}] can download", userName);
                legacy.GlobalInitializer.getLogger().logException("DownloadValidator:CanUserDownload", exe);
            }

            return isDownloadAllowed;
        }

    }
}
