/*
 * Validates the installer parameters of an install-updates command by fetching each named
 * installer to the temp folder, checking it and returning its hash.
 * InstallUpdatesHandler.ValidateParameters reads the msiInstaller flag and the path parameters,
 * then builds one Validator per path and sets its install type, bitness and hash parameter name
 * before calling ValidateInstaller. ValidateInstaller runs, in this order, the extension check,
 * the download, an optional bitness check, the signature and publisher checks and MD5 hashing, and
 * deletes the temp copy afterwards. Failures from any step become CommandException codes, which
 * are recorded on the shared response as invalid parameters rather than thrown.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.legacy;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.UnManagedWrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using XmlManagedMsg;

namespace com.pelvevel.biz.commands
{
    /// <summary>
    /// Holds the settings for checking one installer path. A new instance expects an exe with no
    /// bitness check, so callers set the properties before calling ValidateInstaller. HashName and
    /// HashGuid must be set, because a successful check uses them to name the hash parameter it
    /// returns.
    /// </summary>
    class Validator
    {

        public Validator()
        {
            this.InstallType = InstallTypes.exe;
            this.ValidateBit = false;
            this.BitType = BitTypes.neutral;
        }
        public InstallTypes InstallType { get; set; }

        public bool ValidateBit { get; set; }

        public BitTypes BitType { get; set; }

        public DM2ContentIndexingMsg.DM2CmdActionParameters HashName { get; set; }

        public string HashGuid { get; set; }

        /// <summary>
        /// Any install type other than msi maps to .exe, so the extension check in
        /// ValidateInstaller accepts only one of these two suffixes, chosen by InstallType.
        /// </summary>
        private string Extension
        {
            get
            {
                if (this.InstallType == InstallTypes.msi)
                    return ".msi";
                else
                    return ".exe";
            }
        }

        /// <summary>
        /// Field order and sizes follow the native WINTRUST_FILE_INFO layout that WinVerifyTrust
        /// reads. Sequential layout keeps the fields in declaration order, and cbStruct must hold
        /// the marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Follows the native WINTRUST_DATA layout. Only cbStruct, the UI and union choices and the
        /// file pointer are filled in, so everything else, including the state action, stays zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        /// <summary>
        /// Returns zero when the file's signature verifies under the given action. Any other value
        /// is an error code, which the caller reduces to false.
        /// </summary>
        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        // Verifies the Authenticode signature of the file contents
        private static bool IsFileSignatureValid(string path)
        {
            // The path string and the file-info struct are copied into unmanaged memory because
            // WinTrustData refers to them by address. Both blocks are freed in finally, whether
            // verification succeeds, fails or throws.
            IntPtr pathPtr = Marshal.StringToHGlobalUni(path);
            IntPtr fileInfoPtr = IntPtr.Zero;
            try
            {
                WinTrustFileInfo fileInfo = new WinTrustFileInfo();
                fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
                fileInfo.pcwszFilePath = pathPtr;
                fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // structure that would need releasing.
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);

                WinTrustData data = new WinTrustData();
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData));
                data.dwUIChoice = 2; // WTD_UI_NONE
                data.dwUnionChoice = 1; // WTD_CHOICE_FILE
                data.pFile = fileInfoPtr;
                // WINTRUST_ACTION_GENERIC_VERIFY_V2
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0;
            }
            finally
            {
                if (fileInfoPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(fileInfoPtr);
                Marshal.FreeHGlobal(pathPtr);
            }
        }

        /// <summary>
        /// Throws a CommandException with the invalid-installer code on any failure, including
        /// errors raised by the MSI reader and the certificate APIs. Returning normally means the
        /// file passed every check.
        /// </summary>
        private void IsValidInstaller(string path)
        {
            try
            {
                if (this.InstallType == InstallTypes.msi)
                {
                    // For MSI packages, the ProductName property must equal a fixed expected name,
                    // ignoring case, before any signature work is done.
                    string productName = MsiInfo.GetProperty(path, "ProductName");
                    GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHandler:IsValidInstaller", 2, "MSI product name is {0}", new object[] { productName });
                    if (string.IsNullOrEmpty(productName) || !productName.Equals("OutlookAddinClient", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException("Not an OutlookAddinClient msi");
                    }
                }

                // Validate the signing certificate of the file
                var cert = new X509Certificate2(X509Certificate2.CreateFromSignedFile(path).Handle);
                // Both checks must pass. WinVerifyTrust validates the embedded signature against
                // the file contents, while cert.Verify checks the signer certificate's chain.
                // CreateFromSignedFile throws for an unsigned file, and the catch turns that into
                // the same error code.
                if (!IsFileSignatureValid(path) || !cert.Verify())
                {
                    throw new InvalidOperationException("Downloaded exe/msi is not from trusted source");
                }

                // The signer's simple name must start with a fixed publisher prefix, compared
                // case-insensitively, so a valid signature from any other publisher is still
                // rejected.
                string subjectValue = cert.GetNameInfo(X509NameType.SimpleName, false);
                if (!subjectValue.StartsWith("Pelvevel", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new InvalidOperationException("Downloaded exe/msi is not from \"Pelvevel, Systems\"");
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("InstallUpdatesHandler:IsValidInstaller", ex);
                throw new CommandException((int)CommandErrorCodes.E_RS_INVALID_INSTALLER, ex.Message);
            }
        }

        /// <summary>
        /// Reads the bitness from the MSI through MsiInfo. A read failure becomes an invalid-MSI
        /// CommandException instead of a false result, so callers can tell an unreadable package
        /// from a 32-bit one.
        /// </summary>
        private bool Is64BitMsi(string path)
        {
            bool result = false;
            try
            {
                result = MsiInfo.Is64BitMSI(path);
                GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHandler:Is64BitMsi", 1, "{0} is {1} msi", new object[] { path, result ? "64" : "32" });
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("InstallUpdatesHandler:Is64BitMsi", ex);
				 throw new CommandException((int)CommandErrorCodes.E_RS_INVALID_MSI, ex.Message); 
            }
            return result;

        }

        /// <summary>
        /// Copies the installer from fromPath to toPath. Local paths are refused. For UNC paths, a
        /// network connection to the file's folder is opened first so the file can be seen, and
        /// that connection is disposed in finally. The file is then fetched with WebClient, using
        /// the stored domain credential or, when none matches, the process's default credentials.
        /// </summary>
        private void DownloadInstaller(string fromPath, string toPath)
        {
            NetworkConnection n = null;
            try
            {
                Uri u = new Uri(fromPath);
                // Uri reports a Basic host type for a drive-letter path such as C:\x.exe, so local
                // files are rejected here, while UNC, http and ftp sources continue.
                if (u.HostNameType == UriHostNameType.Basic)
                {
                    throw new CommandException((int)CommandErrorCodes.E_RS_INVALID_INSTALLER_PATH, "Install path cannot be local path. Please specify UNC/http/ftp ");
                }

                NetworkCredential nc = CmdUtils.GetCredential(fromPath);
                if (nc == null)
                {
                    nc = CredentialCache.DefaultNetworkCredentials;
                    GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHandler:DownloadInstaller", 1, "Failed to find current domain credentail on commserv. Will be using default credentials to validate.. ");
                }
                Boolean success = false;
                if (u.IsUnc)
                {
                    int errCode = 0;
                    string errMessage = string.Empty;
                    // At most two attempts are made: the first connects with the process's default
                    // credentials, the second with the credential found above. Any outcome without
                    // a Win32Exception, including file not found, ends the loop, so only a
                    // connection failure leads to a second try.
                    for (int i = 0; i < 2; i++)
                    {
                        try
                        {
                            NetworkCredential connectionCred = (i == 0) ? CredentialCache.DefaultNetworkCredentials : nc;
                            GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHandler:DownloadInstaller", 2, "Trying to establish n/w connection {0} attempt ", new object[] { i });
                            if (n != null)
                            {
                                n.Dispose();
                            }
                            n = new NetworkConnection(Path.GetDirectoryName(fromPath), connectionCred);
                            // Reaching this line means the connection succeeded. A missing file
                            // records the not-found code but still breaks out of the loop, leaving
                            // success false.
                            if (!(System.IO.File.Exists(fromPath)))
                            {
                                errCode = (int)CommandErrorCodes.E_RS_INSTALLER_PATH_NOT_FOUND;
                                errMessage = string.Format("Could not find file {0}", fromPath);
                            }
                            else
                            {
                                success = true;
                            }
                            break;
                        }
                        catch (Win32Exception ex)
                        {
                            GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHandler:DownloadInstaller", 1, "{0} -- {1}", new object[] { ex.ErrorCode, ex.Message });
                            success = false;
                            errCode = (int)CommandErrorCodes.E_RS_INSTALLER_PATH_NOT_FOUND;
                            errMessage = ex.Message;
                            // Logon-failure, access-denied and bad-password native codes are
                            // reported as a credential error instead of path not found. The code
                            // from the last attempt is the one that gets thrown.
                            if (ex.NativeErrorCode == (int)CommandProcessingErrorCodes.ERROR_LOGON_FAILURE ||
                                ex.NativeErrorCode == (int)CommandProcessingErrorCodes.ERROR_ACCESS_DENIED ||
                                ex.NativeErrorCode == (int)CommandProcessingErrorCodes.ERROR_INVALID_PASSWORD)
                                errCode = (int)CommandErrorCodes.E_RS_INSTALLER_CRED_ERR;
                        }
                        // The one-second pause runs only after a failed connection attempt,
                        // because success and file-not-found both leave the loop earlier through
                        // break.
                        Thread.Sleep(1000);
                    }
                    if (!success)
                    {
                        throw new CommandException(errCode, errMessage);
                    }
                }
                // For UNC sources, the share connection opened above is still open while WebClient
                // copies the file. For http and ftp sources, the credential goes straight to the
                // request.
                WebClient w = new WebClient();
                w.Credentials = nc;
                w.DownloadFile(u, toPath);
                // This existence check catches a download that returned without leaving a file at
                // toPath.
                if (!System.IO.File.Exists(toPath))
                    throw new CommandException((int)CommandErrorCodes.E_RS_INSTALLER_DOWNLOAD_FAILURE, "Failed to download the installer from given path");
                else
                    GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHandler:DownloadInstaller", 2, "File successfully downloaded from  {0} to {1}", new object[] { fromPath, toPath });
            }
            catch (CommandException ce)
            {
                // CommandExceptions already carry a specific code and are rethrown unchanged.
                // Every other exception is converted to the download-failure code.
                GlobalInitializer.getLogger().logException("InstallUpdatesHandler:DownloadInstaller", ce);
                throw;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("InstallUpdatesHandler:DownloadInstaller", ex);
                throw new CommandException((int)CommandErrorCodes.E_RS_INSTALLER_DOWNLOAD_FAILURE, ex.Message);
            }
            finally
            {
                if (n != null)
                {
                    n.Dispose();
                }
            }
        }
        /// <summary>
        /// Validates the parameter at paramValues[index], whose value is the installer path.
        /// Nothing is thrown to the caller. On success, a parameter holding the file's MD5 hex
        /// string, named by HashName and HashGuid, is appended to response.specialParams; on
        /// failure, one entry is appended to response.invalidParams. The temp copy is deleted
        /// either way.
        /// </summary>
        public void ValidateInstaller(List<DM2CmdParameter> paramValues, int index, DM2CmdValidateActionResp response)
        {
            int errorCode = 0;
            string errorMessage = string.Empty;
            string tempPath = string.Empty;
            try
            {
                string fromPath = paramValues[index].valueMap.value;

                if (!validExtension(fromPath, this.Extension))
                {
                    throw new CommandException((int)CommandErrorCodes.E_RS_INVALID_INSTALLER_PATH, "Invalid extension type ");
                }

                string fileName = Path.GetFileName(fromPath);
                // The download lands in the system temp folder under the source file's own name,
                // so a source ending in \x64\setup.msi is saved as setup.msi in the temp folder.
                tempPath = Path.Combine(Path.GetTempPath(), fileName);
                GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHAndler:ValidateInstaller", 2, "Downloading file from  {0} to {1}", new object[] { fromPath, tempPath });
                this.DownloadInstaller(fromPath, tempPath);

                // With Bit64, a 32-bit MSI is rejected; with Bit32, a 64-bit one is rejected. A
                // neutral BitType checks nothing even when ValidateBit is true. The bitness check
                // runs before the signature checks.
                if (this.ValidateBit)
                {
                    if (this.BitType == BitTypes.Bit64 && !Is64BitMsi(tempPath))
                    {
                        throw new CommandException((int)CommandErrorCodes.E_RS_32BIT_MSI, "Not a 64 bit installer");
                    }
                    if (this.BitType == BitTypes.Bit32 && Is64BitMsi(tempPath))
                    {
                        throw new CommandException((int)CommandErrorCodes.E_RS_64BIT_MSI, "Not a 32 bit installer");
                    }
                }
                this.IsValidInstaller(tempPath);
                // Generate hash of the file and send it back in the response
                string hash = CalculateMD5Hash(tempPath);
                // CalculateMD5Hash logs errors and returns an empty string instead of throwing, so
                // an empty result is the only sign of failure here.
                if (string.IsNullOrEmpty(hash))
                {
                    throw new CommandException((int)CommandErrorCodes.E_RS_FAILED_MD5, "Failed to calculate checksum");
                }

                // One response is shared by every Validator run for a request, so the list is
                // created once and later hashes are appended to it.
                if (response.specialParams == null)
                {
                    response.specialParams = new List<DM2CmdParameter>();
                }
                DM2CmdParameter newParam = new DM2CmdParameter();
                newParam.valueMap = new NameValueMap();
                newParam.paramGuid = this.HashGuid;
                newParam.valueMap.name = this.HashName.ToString();
                newParam.valueMap.value = hash;
                response.specialParams.Add(newParam);
            }
            catch (CommandException cex)
            {
                GlobalInitializer.getLogger().logException("InstallUpdatesHAndler:ValidateInstaller", cex);
                errorCode = cex.errorCode;
                errorMessage = cex.errorMessage;
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("InstallUpdatesHAndler:ValidateInstaller", ex);
                // Exceptions other than CommandException, such as a bad path format, are reported
                // with the invalid-MSI code.
                errorCode = (int)CommandErrorCodes.E_RS_INVALID_MSI;
                errorMessage = ex.Message;
            }
            finally
            {
                // Runs after success and failure alike. Cleanup ignores an empty tempPath, which
                // is still empty if the failure came before the temp path was built.
                Cleanup(tempPath);
            }

            // If there is an error build the invalid response structure.
            if (errorCode != 0)
            {
                // When user has selected "./x64/setup.exe" we will get the error "The specified path is not exe.. Please specify 64 bit exe" ,this needs to be fixed.
                // Solution: MsiInstaller will never be false for .exe hence changing param name msiInstaller to installer for .exe path
                if (paramValues[index].valueMap.name.Equals(DM2CmdActionParameters.msiInstallerPath.ToString(), StringComparison.OrdinalIgnoreCase)
                && !this.ValidateBit)
                {
                    // This renames the caller's parameter in place, so the invalid entry built
                    // below refers to the renamed parameter.
                    paramValues[index].valueMap.name = DM2CmdActionParameters.installerPath.ToString();
                }
                // Each failing path gets its own entry, so in MSI mode a request with two bad
                // installers yields two invalid parameters.
                DM2CmdValidateActionParamError parErr = new DM2CmdValidateActionParamError()
                {
                    parameter = paramValues[index],
                    error = new Error() { errorCode = errorCode, errLogMessage = errorMessage }
                };
                response.invalidParams.Add(parErr);
            }
            else
            {
                GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHAndler:ValidateInstaller", 2, "The specified installer is valid");
            }
        }

        /// <summary>
        /// Reads the whole file into memory and hashes it in one call. Each byte becomes two
        /// uppercase hex digits, so the result has 32 characters; for example, a first byte of 0x0A
        /// makes the string start with 0A. Any error is logged and yields an empty string.
        /// </summary>
        public string CalculateMD5Hash(string localPath)
        {
            StringBuilder sb = new StringBuilder();
            try
            {

                using (MD5 md5 = MD5.Create())
                {
                    byte[] fileBuffer = File.ReadAllBytes(localPath);
                    byte[] hash = md5.ComputeHash(fileBuffer);
                    for (int i = 0; i < hash.Length; i++)
                    {
                        sb.Append(hash[i].ToString("X2"));
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().logException("CalculateMD5Hash", ex);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Compares only the final extension, ignoring case, so setup.EXE passes for .exe, while
        /// setup.exe.txt and a path with no extension fail.
        /// </summary>
        private bool validExtension(string path, string ext)
        {
            if (Path.GetExtension(path).Equals(ext, StringComparison.OrdinalIgnoreCase))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Deletion is best-effort: errors are logged and swallowed, so cleanup never replaces the
        /// validation result.
        /// </summary>
        private void Cleanup(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("Cleanup", e);
            }
        }
        /// <summary>
        /// neutral is 0, Bit64 is 1 and Bit32 follows at 2. Only Bit64 and Bit32 trigger a check in
        /// ValidateInstaller.
        /// </summary>
        internal enum BitTypes
        {
            neutral,
            Bit64 = 1,
            Bit32
        }

        internal enum InstallTypes
        {
            msi,
            exe
        }
    }

    /// <summary>
    /// Handles the install-updates action. Both flags are true, so its parameters are required and
    /// are checked through ValidateParameters.
    /// </summary>
    public class InstallUpdatesHandler : ActionHandler
    {

        public override bool validationRequired
        {
            get { return true; }
        }

        public override bool parametersMandatory
        {
            get { return true; }
        }

        /// <summary>
        /// Finds the group named after the Install_Updates action, then the field in it whose name
        /// matches paramName ignoring case, and returns that field's GUID. Both the group and the
        /// field must exist in the action definition, otherwise the indexer throws.
        /// </summary>
        private string GetGuid(string paramName, GetAdvanceSearchGroupDataResp actionDefn)
        {
            int groupIndex = actionDefn.searchGroupData.FindIndex(delegate (AdvanceSearchGroupData a) {
                return a.groupName.Equals(DM2CmdActions.Install_Updates.ToString(), StringComparison.OrdinalIgnoreCase);
            });

            int paramIndex = actionDefn.searchGroupData[groupIndex].searchFieldData.FindIndex(delegate (AdvanceSearchFieldData p) {
                return p.fieldName.Equals(paramName, StringComparison.OrdinalIgnoreCase);
            });
            return actionDefn.searchGroupData[groupIndex].searchFieldData[paramIndex].fieldGuid;
        }
        public override DM2CmdValidateActionResp ValidateParameters(List<DM2CmdParameter> paramValues, GetAdvanceSearchGroupDataResp actionDefn)
        {
            DM2CmdValidateActionResp response = new DM2CmdValidateActionResp();
            response.invalidParams = new List<DM2CmdValidateActionParamError>();
            try
            {
                // Each of the three lookups matches the parameter name case-insensitively and
                // takes the first match; parameters with no valueMap are skipped.
                int msiInstallIndex = paramValues.FindIndex(delegate (DM2CmdParameter f) { return f.valueMap != null && f.valueMap.name.Equals(DM2CmdActionParameters.msiInstaller.ToString(), StringComparison.OrdinalIgnoreCase); });
                int installerX86Index = paramValues.FindIndex(delegate (DM2CmdParameter f) { return f.valueMap != null && f.valueMap.name.Equals(DM2CmdActionParameters.installer32BitPath.ToString(), StringComparison.OrdinalIgnoreCase); });
                int installerX64Index = paramValues.FindIndex(delegate (DM2CmdParameter f) { return f.valueMap != null && f.valueMap.name.Equals(DM2CmdActionParameters.msiInstallerPath.ToString(), StringComparison.OrdinalIgnoreCase); });

                // Request-level problems go to response.error, while problems with a single
                // parameter value go to response.invalidParams.
                if (msiInstallIndex == -1)
                {
                    response.error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_PARAM_NOTPROVIDED, errLogMessage = "MsiInstaller parameter is missing " };
                }
                else
                {
                    string msiInstaller = paramValues[msiInstallIndex].valueMap.value;
                    bool isMsi = false;

                    // Only text that bool.TryParse accepts, such as true or False, selects a mode.
                    // Anything else marks the flag parameter itself as invalid.
                    if (bool.TryParse(msiInstaller, out isMsi))
                    {
                        if (isMsi)
                        {
                            // MSI mode needs both paths. The 32-bit path is checked as a 32-bit
                            // MSI and its hash goes to install32BitHash; the msiInstallerPath one
                            // is checked as a 64-bit MSI and its hash goes to installHash. Both
                            // validators run even if the first fails, because ValidateInstaller
                            // records failures instead of throwing.
                            if (installerX64Index == -1 || installerX86Index == -1)
                            {
                                response.error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_INVALID_INSTALL_PARAM, errLogMessage = "Both 64bit and 32bit path needs to be specified" };
                            }
                            else
                            {
                                Validator v = new Validator();
                                v.BitType = Validator.BitTypes.Bit32;
                                v.ValidateBit = true;
                                v.InstallType = Validator.InstallTypes.msi;
                                v.HashName = DM2CmdActionParameters.install32BitHash;
                                v.HashGuid = this.GetGuid(v.HashName.ToString(), actionDefn);
                                v.ValidateInstaller(paramValues, installerX86Index, response);

                                Validator v2 = new Validator();
                                v2.BitType = Validator.BitTypes.Bit64;
                                v2.ValidateBit = true;
                                v2.InstallType = Validator.InstallTypes.msi;
                                v2.HashName = DM2CmdActionParameters.installHash;
                                v2.HashGuid = this.GetGuid(v2.HashName.ToString(), actionDefn);
                                v2.ValidateInstaller(paramValues, installerX64Index, response);
                            }
                        }
                        else
                        {
                            // Exe mode uses one path and prefers the 32-bit parameter. For
                            // example, with only msiInstallerPath present it uses that index and
                            // installHash; with both present it uses installer32BitPath and
                            // install32BitHash.
                            int exeInstallIndex = installerX86Index == -1 ? installerX64Index : installerX86Index;
                            if (exeInstallIndex == -1)
                            {
                                response.error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_INVALID_INSTALLER_PATH, errLogMessage = "exe Path is empty" };
                            }
                            else
                            {
                                Validator v = new Validator();
                                v.InstallType = Validator.InstallTypes.exe;
                                v.ValidateBit = false;
                                v.HashName = installerX86Index == -1 ? DM2CmdActionParameters.installHash : DM2CmdActionParameters.install32BitHash;
                                v.HashGuid = this.GetGuid(v.HashName.ToString(), actionDefn);
                                v.ValidateInstaller(paramValues, exeInstallIndex, response);
                            }
                        }
                    }
                    else
                    {
                        DM2CmdValidateActionParamError err = new DM2CmdValidateActionParamError()
                        {
                            parameter = paramValues[msiInstallIndex],
                            error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_PARAM_INVALID, errLogMessage = "MsiInstaller value is not valid" }
                        };
                        response.invalidParams.Add(err);
                    }
                }
            }
            catch (Exception e)
            {
                // Any unexpected exception, such as a group or field missing in GetGuid, becomes a
                // request-level invalid-request error. Entries already added to invalidParams stay
                // in the response.
                GlobalInitializer.getLogger().logException("InstallUpdatesHandler:ValidateParameters", e);
                response.error = new Error() { errorCode = (int)CommandErrorCodes.E_RS_INVALID_REQUEST, errLogMessage = e.Message };
            }
            GlobalInitializer.getLogger().DebugLvl("InstallUpdatesHandler:ValidateParameters", 4, "ValidateAction response {0}", new object[] { XMLEncoder.encode(response) });
            return response;
        }
    }
}
