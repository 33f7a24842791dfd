/*
 * Opens an authenticated connection to a UNC share through the Win32 NetUseAdd call, then runs
 * file and directory operations on that share through DM2WebLib helpers. Every public file
 * operation first calls NetUseWithCredentials. That call connects only once and records success in
 * bInitialized, so the connection is made lazily on the first operation. An exception in any
 * operation clears bInitialized, so the next operation runs NetUseAdd again. NetUseDelete drops
 * the connection and runs from Dispose or the finalizer. The parameterless constructor leaves the
 * credentials null, so on such an instance every operation returns its failure value.
 */
namespace com.pelvevel.biz.search
{

    using System;
    using System.Runtime.InteropServices;
    
    using global::com.pelvevel.biz.legacy;
    using DM2WebLib;

    public class CVUNCAccessWithCredentials : System.IDisposable
        {

            /// <summary>
            /// Managed mirror of the Win32 USE_INFO_2 record that NetUseAdd receives at level 2.
            /// The fields must keep this order and these types. Sequential layout with Unicode
            /// marshalling sends them as the native record, with each string passed as a
            /// wide-character pointer.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct USE_INFO_2
            {
                /// <summary>
                /// NetUseWithCredentials leaves this null, so the share is connected without
                /// mapping a local drive letter.
                /// </summary>
                internal string ui2_local;
                internal string ui2_remote;
                internal string ui2_password;
                internal uint ui2_status;
                internal uint ui2_asg_type;
                internal uint ui2_refcount;
                internal uint ui2_usecount;
                internal string ui2_username;
                internal string ui2_domainname;
            }

            /// <summary>
            /// Returns 0 on success and a Win32 or network error code otherwise. When the call
            /// rejects a parameter, ParmError receives the index of the first bad field.
            /// </summary>
            [DllImport("NetApi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal extern static uint NetUseAdd(
                string UncServerName,
                uint Level,
                ref USE_INFO_2 Buf,
                out uint ParmError);

            /// <summary>
            /// Removes the connection named by UseName and, like NetUseAdd, returns 0 on success.
            /// </summary>
            [DllImport("NetApi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal extern static uint NetUseDel(
                string UncServerName,
                string UseName,
                uint ForceCond);

            /// <summary>
            /// Set by the first Dispose so that a second Dispose does not call NetUseDelete again.
            /// </summary>
            private System.Boolean disposed = false;

            private System.String sUNCPath;

            private System.String sUser;

            private System.String sPassword;

            private System.String sDomain;

            /// <summary>
            /// Holds the raw code of the last NetUseAdd or NetUseDel call, or the thread's last
            /// Win32 error when NetUseWithCredentials catches an exception. A file operation that
            /// fails by throwing does not change it.
            /// </summary>
            private System.Int32 iLastError;

            /// <summary>
            /// True only after NetUseAdd returned 0, and only until NetUseDelete runs or an
            /// operation catches an exception.
            /// </summary>
            private System.Boolean bInitialized ;


            public CVUNCAccessWithCredentials()
            {
            }
            /// <summary>
            /// Stores the values as given; nothing is checked or connected until the first
            /// operation.
            /// </summary>
            public CVUNCAccessWithCredentials(System.String UNCPath,System.String User,System.String Domain,System.String Password)
            {
                sUNCPath=UNCPath;
                sUser=User;
                sPassword=Password;
                sDomain=Domain;
            }
            public System.Int32 LastError
            {
                get{return this.iLastError;}
            }

            /// <summary>
            /// Runs NetUseDelete whether or not a connection was ever made, so disposing an
            /// unconnected instance still calls NetUseDel and logs any nonzero code. Suppressing
            /// finalization keeps the finalizer from running Dispose a second time.
            /// </summary>
            public void Dispose()
            {
                if (this.disposed == false)
                {
                    this.NetUseDelete();
                }
                this.disposed = true;

                // Suppress finalization.
                System.GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Returns true when the share is already connected or NetUseAdd succeeds now. A
            /// missing user name returns false without any native call and leaves LastError
            /// unchanged.
            /// </summary>
            public System.Boolean NetUseWithCredentials()
            {
                //  Call to function that connects to the Shared Drive using Credentials provided.
                System.Boolean rc = false;
                try
                {
                    if (this.bInitialized)
                    {
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::NetUseWithCredentials",
                            10,
                            "Initialized already."
                            );
                        rc = true;
                    }
                    else
                    {
                        // With a null or empty user name the share is never connected, so every
                        // operation stops here and returns its failure value.
                        if (this.sUser==null || this.sUser.Length ==0)
                        {
                            GlobalInitializer.getLogger().DebugLvl(
                                "CVUNCAccessWithCredentials::NetUseWithCredentials",
                                10,
                                "UserName not set."
                                );
                        }
                        else
                        {
                            USE_INFO_2 useinfo = new USE_INFO_2();

                            useinfo.ui2_remote = sUNCPath;
                            useinfo.ui2_username = sUser;
                            useinfo.ui2_domainname = sDomain;
                            useinfo.ui2_password = sPassword;
                            // Assignment type 0 is the Win32 disk-device type, which asks for a
                            // file-share connection.
                            useinfo.ui2_asg_type = 0;
                            useinfo.ui2_usecount = 1;
                            System.UInt32 paramErrorIndex = 0;

                            // A null server name runs the call on the local computer, and level 2
                            // tells the API that Buf is a USE_INFO_2.
                            System.UInt32 returncode = NetUseAdd(null, 2, ref useinfo, out paramErrorIndex);
                            // On a nonzero code, rc and bInitialized both stay false, so the next
                            // operation tries NetUseAdd again. The code is still kept in LastError
                            // below.
                            if (returncode == 0)
                            {
                                GlobalInitializer.getLogger().DebugLvl(
                                    "CVUNCAccessWithCredentials::NetUseWithCredentials",
                                    10,
                                    "NetUseAdd Login successful");
                                this.bInitialized = true;
                                rc = true;
                            }
                            this.iLastError = (System.Int32) returncode;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // No return code exists when the call throws, so the thread's last Win32 error
                    // is stored instead.
                    this.iLastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::NetUseWithCredentials", ex);

                    this.bInitialized = false;
                }
                return rc;
            }

            /// <summary>
            /// Clears bInitialized before calling the API, so even a failed delete makes the next
            /// operation reconnect with NetUseAdd.
            /// </summary>
            public System.Boolean NetUseDelete()
            {
                //  Call function to remove the network connection of this shared drive.
                System.Boolean rc = false;
                try
                {
                    this.bInitialized = false;

                    //	Call the API to delete the existing network connection for the shared drive.
                    System.UInt32 returncode;
                    // The use name is the UNC path itself because no local device was assigned.
                    // Force level 2 is the strongest Win32 force condition and closes the
                    // connection even while files on it are open.
                    returncode = NetUseDel(null,this.sUNCPath, 2);

                    if (returncode != 0)
                    {
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::NetUseDelete",
                            10,
                            "Error Code during NetUseDel[{0}].",
                            (System.Object) returncode
                            );
                    }
                    this.iLastError = (System.Int32) returncode;
                    // Returns true only for code 0; LastError keeps the code either way.
                    rc = (returncode == 0);
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::NetUseDelete", ex);
                    GlobalInitializer.getLogger().DebugLvl("CVUNCAccessWithCredentials::NetUseDelete",
                                                                   (System.Int32) dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Error Code [{0}].",
                                                                   (System.Object)
                                                                   System.Runtime.InteropServices.Marshal.
                                                                       GetLastWin32Error());
                    this.bInitialized = false;
                }
                return rc;
            }

            /// <summary>
            /// Returns false both when the share cannot be connected and when the directory is
            /// missing; the result does not tell the two cases apart.
            /// </summary>
            public System.Boolean IsExists(System.String path)
            {
                System.Boolean rc = false;
                try
                {
                    // Connects lazily; after the first success this is only a flag check.
                    if (this.NetUseWithCredentials())
                    {
                        rc = DM2WebLib.CVDirectory.Exists(path);
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::IsExists",
                            10,
                            "Directory [{0}] exists[{1}].",
                            path,
                            rc
                            );
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::IsExists", ex);
                    GlobalInitializer.getLogger().DebugLvl("CVUNCAccessWithCredentials::IsExists",
                                                                  (System.Int32)dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Error Code [{0}].",
                                                                  (System.Object)
                                                                  System.Runtime.InteropServices.Marshal.
                                                                      GetLastWin32Error());
                    // Clearing the flag makes the next operation run NetUseAdd again rather than
                    // rely on the earlier connection.
                    this.bInitialized = false;
                }
                return rc;
            }

            /// <summary>
            /// Same connect-then-check pattern as IsExists, but tests for a file through CVFile.
            /// </summary>
            public System.Boolean IsFileExists(System.String path)
            {
                System.Boolean rc = false;
                try
                {
                    if (this.NetUseWithCredentials())
                    {
                        rc = DM2WebLib.CVFile.Exists(path);
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::IsFileExists",
                            10,
                            "File [{0}] exists[{1}].",
                            path,
                            rc
                            );
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::IsFileExists", ex);
                    GlobalInitializer.getLogger().DebugLvl(
                        "CVUNCAccessWithCredentials::IsFileExists",
                        (System.Int32) dmDEBUGLvl.dmDEBUGLvl_CRITICAL,
                        "Error Code [{0}].",
                        (System.Object) System.Runtime.InteropServices.Marshal.GetLastWin32Error()
                        );
                    this.bInitialized = false;
                }
                return rc;
            }

            /// <summary>
            /// Returns 0 when the share cannot be connected or the listing throws, which is the
            /// same value as an empty directory.
            /// </summary>
            public System.Int32 GetFilesCount(System.String path)
            {
                System.Int32 iCount = 0;
                try
                {
                    if (this.NetUseWithCredentials())
                    {
                        iCount = DM2WebLib.CVDirectory.GetFiles(path).Count;
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::GetFilesCount",
                            10,
                            "Directory [{0}]File count [{1}].",
                            path,
                            iCount
                            );
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::GetFilesCount", ex);
                    GlobalInitializer.getLogger().DebugLvl("CVUNCAccessWithCredentials::GetFilesCount",
                                                                  (System.Int32)dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Error Code [{0}].",
                                                                   (System.Object)
                                                                  System.Runtime.InteropServices.Marshal.
                                                                      GetLastWin32Error());

                    this.bInitialized = false;
                }
                return iCount;
            }

            /// <summary>
            /// Returns an empty string on any failure, which cannot be told apart from an empty
            /// file.
            /// </summary>
            public System.String ReadAllText(System.String path)
            {
                System.String buf = System.String.Empty;
                try
                {
                    if (this.NetUseWithCredentials())
                    {
                        buf= DM2WebLib.CVFile.ReadAllText(path);
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::ReadAllText",
                            10,
                            "ReadAllText size [{0}]",
                            buf.Length);
                    }
                }
                catch (System.Exception ex)
               {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::ReadAllText", ex);
                    this.bInitialized = false;
                }
                return buf;
            }

            /// <summary>
            /// Returns null, not an empty array, when the share cannot be connected or the read
            /// throws, so callers must check for null.
            /// </summary>
            public System.Byte[] ReadAllBytes(System.String path)
            {
                System.Byte[] buf = null;
                try
                {
                    if (this.NetUseWithCredentials())
                    {
                        buf = DM2WebLib.CVFile.ReadAllBytes(path);
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::ReadAllBytes",
                            10,
                            "ReadAllBytes size [{0}]",
                            buf.Length);
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::ReadAllBytes", ex);
                    this.bInitialized = false;
                }
                return buf;
            }
            /// <summary>
            /// Returns true as soon as CVDirectory.CreateDirectory returns without throwing.
            /// </summary>
            public System.Boolean CreateDirectory(System.String directory)
            {
                System.Boolean rc = false;
                try
                {
                    if (this.NetUseWithCredentials())
                    {
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::CreateDirectory",
                            10,
                            "Creating directory [{0}].",
                            directory
                            );
                        DM2WebLib.CVDirectory.CreateDirectory(directory);
                        rc = true;
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::CreateDirectory", ex);
                    this.bInitialized = false;
                }
                return rc;
            }

            /// <summary>
            /// Unlike the other operations, the result comes from CVFile.CopyFile itself, so a copy
            /// that reports failure without throwing also returns false.
            /// </summary>
            public System.Boolean Copy(System.String sourceFile, System.String destinationFile)
            {
                System.Boolean rc = false;
                try
                {
                    if (this.NetUseWithCredentials())
                    {
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::Copy",
                            10,
                            "Copying file from source[{0}] to destination [{1}].",
                            sourceFile,
                            destinationFile
                            );
                        rc = DM2WebLib.CVFile.CopyFile(sourceFile,destinationFile,true,false);
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::Copy", ex);
                    GlobalInitializer.getLogger().DebugLvl("CVUNCAccessWithCredentials::Copy",
                                                               (System.Int32) dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Error Code [{0}].",
                                                                 (System.Object)
                                                               System.Runtime.InteropServices.Marshal.
                                                                   GetLastWin32Error());
                    this.bInitialized = false;
                }
                return rc;
            }

            /// <summary>
            /// Returns true as soon as CVFile.Delete returns without throwing.
            /// </summary>
            public System.Boolean Delete(System.String file)
            {
                System.Boolean rc = false;
                try
                {
                    if (this.NetUseWithCredentials())
                    {
                        GlobalInitializer.getLogger().DebugLvl(
                            "CVUNCAccessWithCredentials::Delete",
                            10,
                            "Deleting file ["+file+"] "
                            );
                        DM2WebLib.CVFile.Delete(file);
                        rc = true;
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalInitializer.getLogger().logException("CVUNCAccessWithCredentials::Delete", ex);
                    GlobalInitializer.getLogger().DebugLvl("CVUNCAccessWithCredentials::Delete",
                                                                 (System.Int32)dmDEBUGLvl.dmDEBUGLvl_CRITICAL, "Error Code [{0}].",
                                                                 (System.Object)
                                                                 System.Runtime.InteropServices.Marshal.
                                                                     GetLastWin32Error());
                    this.bInitialized = false;
                }
                return rc;
            }

            /// <summary>
            /// Runs only when Dispose was never called, because Dispose suppresses finalization; it
            /// then removes the share connection.
            /// </summary>
            ~CVUNCAccessWithCredentials()
            {
                this.Dispose();
            }



        }
}
