/*
 * Finds the network share where email previews are stored and places preview files in a numbered
 * folder tree under it. GetPreviewPathObject reads the share location for a subclient and user as
 * XML, decodes it, decrypts the account password, connects to the share and caches one object per
 * share path in a static dictionary. Copy then calls ConstructPathForPreview to pick a target
 * folder. That method fills the current folder up to 500 files and then advances a
 * backslash-separated counter with levels numbered 0 to 249. The counter is kept in the setting
 * sCICachedPreviewPath, which is one value per focus key rather than one per share, so every
 * cached share reads and advances the same counter, and the static Locker serializes cache updates
 * and file operations across all objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CVRecall.Common.EncryptionUtils;
using DM2WebDB;
using DM2WebLib;
using com.pelvevel.biz.legacy;


namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Each instance wraps one share: uncCredObj carries the credentials and file operations, and
    /// BasePreviewPath is its root. The file helpers return false, 0 or null when either is
    /// missing.
    /// </summary>
    public class CVPreviewPath
    {
        /// <summary>
        /// Number of files a folder may hold before ConstructPathForPreview moves on to the next
        /// numbered folder.
        /// </summary>
        private const int MAXFILESINFOLDER = 500;
        /// <summary>
        /// Each folder level is numbered 0 to 249, and reaching 249 carries into the level above,
        /// like a counter in base 250.
        /// </summary>
        private const int MAXDIRECTORIESINFOLDER = 250;

        /// <summary>
        /// Static lock shared by all instances; it guards the share cache and serializes copies and
        /// deletes against every share.
        /// </summary>
        private static readonly object Locker = new object();
        /// <summary>
        /// Keyed by the share path with trailing slashes trimmed, so "\\srv\p\" and "\\srv\p" share
        /// one entry; this class adds entries but never removes them.
        /// </summary>
        private static Dictionary<string, CVPreviewPath> dictpreviewPath = new Dictionary<string, CVPreviewPath>();
        /// <summary>
        /// Holds only the value last read or set; the property getter reads the setting again on
        /// each access.
        /// </summary>
        private string lastPreviewPath;
        /// <summary>
        /// Set only by the share-path overload of GetPreviewPathObject and left null otherwise.
        /// </summary>
        private CVUNCAccessWithCredentials uncCredObj;
        private string basePreviewPath;
        private static EvDebugDM2Wrapper logger = GlobalInitializer.getLogger();
        /// <summary>
        /// Returns null when the location cannot be read or decoded, or when any step throws, since
        /// exceptions are logged and swallowed.
        /// </summary>
        public static CVPreviewPath GetPreviewPathObject(int subclientID, String userGuid)
        {
            CVPreviewPath cVPreviewPath = null;
            try
            {
                logger.DebugLvl("CVPreviewPath::GetPreviewPathObject", 5, "Initializing with appid [{0}] , userGuid [{1}] .", subclientID, userGuid);
                var previewProps = GetEmailContentIndexingProps(subclientID, userGuid);
                if (previewProps != null)
                {
                    cVPreviewPath = GetPreviewPathObject(previewProps.previewPathDir);
                }
                else
                {
                    logger.DebugLvl("CVPreviewPath::GetPreviewPathObject", 5, "EmailContentIndexingProps xml conversion is null.");
                }
            }
            catch (Exception ex)
            {
                logger.logException("CVPreviewPath::GetPreviewPathObject", ex);
            }

            return cVPreviewPath;
        }

        public static IdaMsg.EmailContentIndexingProps GetEmailContentIndexingProps(int subclientID, String userGuid)
        {
            IdaMsg.EmailContentIndexingProps previewProps = null;
            try
            {
                // An empty or null reply leaves previewProps null, and callers treat null as
                // having no location.
                String indexprop = new dmClient().GetCIPreviewLocDetails(subclientID, userGuid);
                if (!string.IsNullOrEmpty(indexprop))
                {
                    previewProps = new IdaMsg.EmailContentIndexingProps();
                    XmlManagedMsg.XMLDecoder.ReadXml(indexprop, previewProps);
                }
            }
            catch (Exception ex)
            {
                logger.logException("CVPreviewPath::GetPreviewPathObject", ex);
            }
            if (previewProps == null)
            {
                logger.DebugLvl("CVPreviewPath::GetPreviewPathObject", 5, "EmailContentIndexingProps xml conversion is null.");
            }

            return previewProps;

        }

        public static CVPreviewPath GetPreviewPathObject(IdaMsg.FilePath previewPath)
        {
            CVPreviewPath cVPreviewPath = null;
            try
            {
                if (previewPath != null)
                {
                    var uncPath = previewPath.path.TrimEnd('\\', '/');
                    // The stored password bytes are read as UTF-8 text and passed to
                    // dmConf.DecryptInputString, with passwdLen passed by reference.
                    var password = Encoding.UTF8.GetString(previewPath.userAccount.password, 0, previewPath.userAccount.password.Length);
                    int passwdLen = password.Length;
                    String pwd = dmConf.DecryptInputString(password, ref passwdLen);
                    var domainName = previewPath.userAccount.domainName;
                    var userName = previewPath.userAccount.userName;
                    if (string.IsNullOrEmpty(domainName))
                    {
                        if (userName.Contains('\\') || userName.Contains('/'))
                        {
                            var characterList = new char[] { '\\', '/' };
                            string[] parts = userName.Split(characterList);
                            domainName = parts[0]; //Before backslash
                            userName = parts[1]; //After backslash
                        }
                    }
                    // This first check only spares the connection attempt when the share is
                    // already cached.
                    CVPreviewPath cachedPath;
                    bool isCached;
                    lock (Locker)
                    {
                        isCached = dictpreviewPath.TryGetValue(uncPath, out cachedPath);
                    }
                    if (isCached)
                    {
                        logger.DebugLvl("CVPreviewPath::GetPreviewPathObject(previewPath)", 10, "uncpath[{0}] exists in dictionary cache.", uncPath);
                        cVPreviewPath = cachedPath;
                    }
                    else
                    {
                        // If the connection fails, this new object is still returned, uncached and
                        // with BasePreviewPath null, so its path-based methods return false or
                        // null and the next call tries to connect again.
                        cVPreviewPath = new CVPreviewPath();
                        logger.DebugLvl("CVPreviewPath::GetPreviewPathObject(previewPath)", 5, "User[{0}] , domain [{1}] uncpath [{2}] to store preview.", userName, domainName, uncPath);
                        cVPreviewPath.uncCredObj = new CVUNCAccessWithCredentials(uncPath, userName, domainName, pwd);
                        if (cVPreviewPath.uncCredObj.NetUseWithCredentials())
                        {
                            cVPreviewPath.BasePreviewPath = uncPath;
                            // Another thread may have connected and cached the same share between
                            // the two locked sections; the cached object then wins and this one is
                            // dropped, so each share keeps a single instance.
                            lock (Locker)
                            {
                                if (dictpreviewPath.ContainsKey(uncPath))
                                {
                                    logger.DebugLvl("CVPreviewPath::GetPreviewPathObject(previewPath)", 10, "uncpath[{0}] exists in dictionary cache.", uncPath);
                                    cVPreviewPath = dictpreviewPath[uncPath];
                                }
                                else
                                {
                                    dictpreviewPath.Add(uncPath, cVPreviewPath);
                                    logger.DebugLvl("CVPreviewPath::GetPreviewPathObject(previewPath)", 10, "BasePreviewPath set to [{0}].", cVPreviewPath.BasePreviewPath);
                                }
                            }
                        }
                        else
                        {
                            logger.DebugLvl("CVPreviewPath::GetPreviewPathObject(previewPath)", 5, "NetUseWithCredentials failed.");
                        }
                    }
                }
                else
                {
                    logger.DebugLvl("CVPreviewPath::GetPreviewPathObject(previewPath)", 5, "EmailContentIndexingProps previewPath xml conversion is null.");
                }
            }
            catch (Exception ex)
            {
                logger.logException("CVPreviewPath::GetPreviewPathObject(previewPath)", ex);
            }

            return cVPreviewPath;
        }

        /// <summary>
        /// The setter writes sCICachedPreviewPath under the local machine registry key for the
        /// current focus, so one value is shared by every instance. A failed read yields null and a
        /// failed write is only logged.
        /// </summary>
        public string LastPreviewPath
        {
            get
            {
                try
                {
                    string value = null;
                    lastPreviewPath = dmConf.GetGenericStringVal("sCICachedPreviewPath", value);
                }
                catch (Exception)
                {
                    lastPreviewPath = null;
                }
                return lastPreviewPath;
            }
            set
            {
                try
                {
                    Microsoft.Win32.Registry.SetValue(string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\PelveVel Systems\Galaxy\{0}\DM2WebSearchServer", dmConf.getFocus()), "sCICachedPreviewPath", value);
                }
                catch (Exception ex)
                {
                    logger.logException("CVPreviewPath:LastPreviewPath", ex);
                }
            }
        }

        public string BasePreviewPath
        {
            get
            {
                return basePreviewPath;
            }
            set
            {
                basePreviewPath = value;
            }
        }

        /// <summary>
        /// Advances the folder counter like an odometer and stores the result in LastPreviewPath.
        /// It returns whatever the setting holds afterwards, which is the old value if the write
        /// failed.
        /// </summary>
        private string ReturnNextAvailablePath()
        {
            try
            {
                if (string.IsNullOrEmpty(this.LastPreviewPath))
                {
                    // The first numbered folder under the share root.
                    this.LastPreviewPath = "\\0";
                }
                else
                {
                    // The leading backslash makes parsePath[0] empty, which is why the loop stops
                    // above index 0; for example "\3\17" splits into "", "3" and "17".
                    string[] parsePath = this.LastPreviewPath.Split('\\');
                    bool isNew = true;
                    for (var indexLevel = parsePath.Length - 1; indexLevel > 0; indexLevel--)
                    {
                        int lastLevel;
                        // A segment that does not parse counts as 0 and is advanced to 1.
                        Int32.TryParse(parsePath[indexLevel], out lastLevel);
                        // The lowest level with room is incremented and ends the walk, so "\3\17"
                        // becomes "\3\18". For "\3\249" the last level resets to 0 and carries,
                        // giving "\4\0".
                        if (lastLevel < MAXDIRECTORIESINFOLDER - 1)
                        {
                            isNew = false;
                            lastLevel++;
                            parsePath[indexLevel] = lastLevel.ToString();
                            break;
                        }
                        else if (lastLevel == (MAXDIRECTORIESINFOLDER - 1))
                        {
                            lastLevel = 0;
                            parsePath[indexLevel] = lastLevel.ToString();
                        }
                    }
                    // Every level was at 249, so the tree gains a level and restarts at all zeros.
                    // For "\249", the array is resized to three slots and then rebuilt as two "0"
                    // entries, giving "\0\0"; the resize only sets the count used by Repeat.
                    if (isNew)
                    {
                        Array.Resize(ref parsePath, parsePath.Length + 1);
                        parsePath = Enumerable.Repeat<string>("0", parsePath.Length - 1).ToArray();
                    }
                    if (parsePath.Length > 0)
                    {
                        // Path.Combine skips the empty first segment and joins the parts with
                        // backslashes, so the stored value begins with one backslash;
                        // ConstructPathForPreview relies on this when it appends the value to the
                        // base path.
                        this.LastPreviewPath = "\\" + Path.Combine(parsePath);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException("CVPreviewPath::ReturnNextAvailablePath", ex);
            }
            return this.LastPreviewPath;
        }
        /// <summary>
        /// Checked through the share's credentials; returns false when there is no credential
        /// object.
        /// </summary>
        private bool isDirectoryExists(string path)
        {
            return uncCredObj != null && uncCredObj.IsExists(path);
        }

        private int GetFilesCount(string path)
        {
            if (uncCredObj != null)
            {
                return uncCredObj.GetFilesCount(path);
            }
            return 0;
        }
        private bool CreateDirectory(string directory)
        {
            return uncCredObj != null && uncCredObj.CreateDirectory(directory);
        }

        /// <summary>
        /// Takes a full path, not one relative to BasePreviewPath, unlike IsFileExists, DeleteFile
        /// and CopyFrom.
        /// </summary>
        public string ReadAllText(string path)
        {
            if (uncCredObj != null)
            {
                return uncCredObj.ReadAllText(path);
            }
            return null;
        }

        public byte[] ReadAllBytes(string path)
        {

            if (uncCredObj != null)
            {
                return uncCredObj.ReadAllBytes(path);
            }
            return null;
        }

        public bool IsFileExists(string path)
        {
            if (uncCredObj != null && this.BasePreviewPath != null)
            {
                // Leading backslashes are stripped because Path.Combine would otherwise treat the
                // rooted second part as absolute and drop the base path.
                var filePath = Path.Combine(this.BasePreviewPath, path.TrimStart(new[] { '\\' }));
                return uncCredObj.IsFileExists(filePath);
            }
            return false;
        }

        public bool DeleteFile(string relativePreviewPath)
        {
            var isDeleted = false;
            if (this.BasePreviewPath == null)
            {
                return false;
            }
            var filePath = Path.Combine(this.BasePreviewPath, relativePreviewPath.TrimStart(new[] { '\\' }));
            // Deletes run under the same static lock as copies, so a file is not removed while
            // Copy is placing one in the tree.
            lock (Locker)
            {
                isDeleted = uncCredObj?.Delete(filePath) ?? false;
            }
            if (isDeleted)
            {
                logger.DebugLvl("CVPreviewPath:DeleteFile", 10, " Successfully deleted the preview from " + filePath + " ");
            }
            else
            {
                logger.DebugLvl("CVPreviewPath:DeleteFile", 1, " Failed to delete the preview from " + filePath);
            }

            return isDeleted;
        }

        /// <summary>
        /// Copies a stored preview out of the share to destinationPath; the source is resolved
        /// against BasePreviewPath as in DeleteFile.
        /// </summary>
        public bool CopyFrom(string relativePreviewPath, string destinationPath)
        {
            var isCopied = false;
            if (this.BasePreviewPath == null)
            {
                return false;
            }
            var filePath = Path.Combine(this.BasePreviewPath, relativePreviewPath.TrimStart(new[] { '\\' }));
            lock (Locker)
            {
                isCopied = uncCredObj?.Copy(filePath, destinationPath) ?? false;
            }
            if (isCopied)
            {
                logger.DebugLvl("CVPreviewPath:CopyFrom", 2, " Successfully copied the preview from {0} to {1}", filePath, destinationPath);
            }
            else
            {
                logger.DebugLvl("CVPreviewPath:CopyFrom", 1, " Failed to copy the preview from {0} to {1}", filePath, destinationPath);
            }

            return isCopied;
        }

        public string Copy(string sourceFile, string destinationFileName)
        {
            string destinationPath = null;
            // The lock covers choosing the folder, advancing the counter and copying, so
            // concurrent callers in this process count each other's files and do not advance the
            // counter twice for one full folder.
            lock (Locker)
            {
                var filePath = ConstructPathForPreview(destinationFileName);
                if (!string.IsNullOrEmpty(filePath))
                {
                    logger.DebugLvl("CVPreviewPath::Copy", 5, "Moving preview to [{0}]", filePath);
                    if (uncCredObj?.Copy(sourceFile, filePath) ?? false)
                    {
                        destinationPath = filePath;
                    }
                    else
                    {
                        logger.DebugLvl("CVPreviewPath::Copy", 5, "Copying to path [{0}] failed.", filePath);
                    }
                }
                else
                {
                    logger.DebugLvl("CVPreviewPath::Copy", 5, "Destination path is emtpy.", filePath);
                }
            }
            return destinationPath;
        }


        /// <summary>
        /// Returns the full path for fileName in the current numbered folder, or null when
        /// BasePreviewPath is empty or a step throws.
        /// </summary>
        private string ConstructPathForPreview(string fileName)
        {
            string destinationPath = null;
            try
            {
                if (!string.IsNullOrEmpty(this.BasePreviewPath))
                {

                    StringBuilder path = new StringBuilder();
                    path.Append(this.BasePreviewPath);
                    // LastPreviewPath begins with a backslash, so plain appending works:
                    // "\\srv\prev" plus "\3\18" gives "\\srv\prev\3\18". An empty counter leaves
                    // the share root itself.
                    path.Append(this.LastPreviewPath);

                    // If the counter's folder is missing, the counter is reset to empty and files
                    // go to the share root.
                    if (!isDirectoryExists(path.ToString()))
                    {
                        logger.DebugLvl("CVPreviewPath::ConstructPathForPreview", 5, "Directory Path [{0}] doesnt existing starting fresh.", path.ToString());
                        path.Clear();
                        path.Append(this.BasePreviewPath);
                        this.LastPreviewPath = string.Empty;
                    }
                    // Counts files directly in the chosen folder. At 500 the next counter value is
                    // used, so a full "\0" moves on to "\1", and that folder is created if it does
                    // not yet exist.
                    if (GetFilesCount(path.ToString()) >= MAXFILESINFOLDER)
                    {
                        logger.DebugLvl("CVPreviewPath::ConstructPathForPreview", 5, "MAXFILESINFOLDER [{0}] reached in directory [{1}]", MAXFILESINFOLDER, path.ToString());
                        path.Clear();
                        path.Append(this.BasePreviewPath);
                        var directory = ReturnNextAvailablePath();
                        logger.DebugLvl("CVPreviewPath::ConstructPathForPreview", 3, "New relative path [{0}] ", directory);
                        if (!string.IsNullOrEmpty(directory))
                        {
                            path.Append(directory);
                            if (!isDirectoryExists(path.ToString()))
                            {
                                logger.DebugLvl("CVPreviewPath::ConstructPathForPreview", 3, "Returning new directory[{0}] ", path.ToString());
                                CreateDirectory(path.ToString());
                            }
                        }
                    }
                    // Below 500 files, the current folder is kept and the file name is joined to
                    // it.
                    destinationPath = Path.Combine(path.ToString(), fileName);
                    logger.DebugLvl("CVPreviewPath::ConstructPathForPreview", 3, "Returning final path[{0}] ", destinationPath);
                }
            }
            catch (Exception ex)
            {
                logger.logException("CVPreviewPath::ConstructPathForPreview", ex);
            }
            return destinationPath;
        }
    }
}
