/*
 * Resolves the application's data root and hands out subfolders of it for config, logs, tracing
 * and installers, creating each one on demand. The root is chosen once, when the class is first
 * touched, by FindAppDataPath, and SetApplicationDirectory can replace it later. Every
 * Get...Directory call joins the current root with a fixed subfolder and an optional extra
 * segment. When the root has to be created under the application-data folder, it gets an explicit
 * access list limited to Local System, Administrators and the running account. Tracer reads
 * AppDataDirectory in its constructor, so building any Tracer runs this lookup.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace IXVEVO.Sda.Common
{
    public static class DirectoryFinder
    {
        const string ConfigDirectoryPath = "config";
        const string TracingDirectoryPath = "tracing";
        const string LogDirectoryPath = "logs";
        const string InstallerDirectoryPath = "installers";
        const string DataDirectoryName = "IXVEVO";
        /// <summary>
        /// Holds two path segments, so the root ends in two nested folders below DataDirectoryName.
        /// </summary>
        const string ApplicationName = "HPSmartDeviceAgent\\Service";

        /// <summary>
        /// Fixed candidate roots that FindAppDataPath tries, the SysWOW64 one first.
        /// </summary>
        const string AppDataPath1 = "c:\\Windows\\System32\\config\\systemprofile\\AppData\\Roaming";
        const string AppDataPath2 = "c:\\Windows\\SysWOW64\\config\\systemprofile\\AppData\\Roaming";
        public const string LogFilename = "HPSmartDeviceAgent.log";

        /// <summary>
        /// Serializes SetUpDirectory so two threads do not create and re-secure the same folder at
        /// once.
        /// </summary>
        static object _syncRoot = new object();

        /// <summary>
        /// Set when the class is first used; a null value makes every Get...Directory call return
        /// an empty string.
        /// </summary>
        public static string AppDataDirectory { get; set; } = FindAppDataPath();

        /// <summary>
        /// Tries the SysWOW64 candidate, then the System32 one, and finally falls back to
        /// GetApplicationDataDirectory(). A candidate is taken only when its log file can be read
        /// and the file's whole text equals LogFilename, ignoring case. Any exception, such as a
        /// missing file, moves on to the next candidate.
        /// </summary>
        static string FindAppDataPath()
        {
            string appDir;
            try
            {
                appDir = Path.Combine(AppDataPath2, DataDirectoryName, ApplicationName);
                if (File.ReadAllText(Path.Combine(appDir, LogFilename)).Equals(LogFilename, StringComparison.InvariantCultureIgnoreCase))
                {
                    return appDir;
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                appDir = Path.Combine(AppDataPath1, DataDirectoryName, ApplicationName);
                if (File.ReadAllText(Path.Combine(appDir, LogFilename)).Equals(LogFilename, StringComparison.InvariantCultureIgnoreCase))
                {
                    return appDir;
                }
            }
            catch (Exception e)
            {
            }

            // Can be an empty string if the folder could not be created.
            appDir = GetApplicationDataDirectory();

            return appDir;
        }
        /// <summary>
        /// Affects later calls only; Tracer instances already built keep the log path they
        /// computed.
        /// </summary>
        public static void SetApplicationDirectory(string directory)
        {
            AppDataDirectory = directory;
        }
        public static string GetDynamicConfigDirectory()
        {
            return GetDynamicConfigDirectory(null);
        }

        public static string GetDynamicConfigDirectory(string append)
        {
            return GetApplicationDataDirectory(ConfigDirectoryPath, append);
        }

        public static string GetDynamicLogDirectory(string append)
        {
            return GetApplicationDataDirectory(LogDirectoryPath, append);
        }

        public static string GetDynamicTracingDirectory(string append)
        {
            return GetApplicationDataDirectory(TracingDirectoryPath, append);
        }

        /// <summary>
        /// With install null the result is root\installers plus the optional append. Otherwise
        /// install sits in between: root C:\R, install "a" and append "b" give C:\R\installers\a\b.
        /// </summary>
        public static string GetDynamicInstallersDirectory(string install, string append)
        {
            string path = InstallerDirectoryPath;
            if (install != null)
            {
                path = Path.Combine(path, install);
            }

            return GetApplicationDataDirectory(path, append);
        }

        public static string GetDynamicInstallersDirectory(string installPath)
        {
            return GetDynamicInstallersDirectory(installPath, null);
        }

        public static string GetDynamicInstallersDirectory()
        {
            return GetDynamicInstallersDirectory(null, null);
        }

        /// <summary>
        /// Returns string.Empty when no root is set and null when the folder could not be created,
        /// so callers must handle both. Each segment is joined and normalized with GetFullPath, so
        /// a ".." segment or a rooted segment changes where the result points. For example, root
        /// C:\R, directory "logs" and append "x" yield C:\R\logs\x, created if missing. These
        /// subfolders get no explicit access list of their own and inherit the root's.
        /// </summary>
        static string GetApplicationDataDirectory(string directory, string append)
        {
            string dataDirectory = AppDataDirectory;

            if (dataDirectory == null)
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(directory))
            {
                dataDirectory = Path.GetFullPath(Path.Combine(dataDirectory, directory));
            }

            if (!string.IsNullOrEmpty(append))
            {
                dataDirectory = Path.GetFullPath(Path.Combine(dataDirectory, append));
            }

            if (!EnsureDirectoryExists(dataDirectory))
            {
                dataDirectory = null;
            }
            return dataDirectory;
        }

        /// <summary>
        /// Builds ApplicationData\DataDirectoryName\ApplicationName, using the 32-bit common
        /// program files folder when ApplicationData is empty. Only a folder that did not exist
        /// before gets the restricted access list; an existing one is returned as it is. Returns an
        /// empty string if the folder still does not exist afterwards.
        /// </summary>
        static string GetApplicationDataDirectory()
        {
            string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(baseDir))
            {
                baseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
            }

            var dataDirectory = Path.GetFullPath(Path.Combine(baseDir, DataDirectoryName, ApplicationName));
            if (!Directory.Exists(dataDirectory))
            {
                SetUpDirectory(dataDirectory);
            }

            if (Directory.Exists(dataDirectory))
            {
                return dataDirectory;
            }
            return string.Empty;
        }

        static void SetUpDirectory(string path)
        {
            if (_syncRoot == null)
            {
                _syncRoot = new object();
            }

            lock (_syncRoot)
            {
                // The access list is written only once the folder exists. Where ACLs cannot be set
                // or the account lacks the right, the two caught exceptions leave the folder with
                // its default permissions.
                if (EnsureDirectoryExists(path))
                {
                    try
                    {
                        // Get the current user identity
                        IdentityReference user;
                        using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                        {
                            user = identity.User;
                        }
                        var security = new DirectorySecurity();

                        // Protect access rules
                        security.SetAccessRuleProtection(true, false);

                        // Add access rule for Local System and clear all inherited permissions
                        IdentityReference system = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                        security.AddAccessRule(FullControlRule(system));

                        // Add access rule for Administrators
                        IdentityReference adminstrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        security.AddAccessRule(FullControlRule(adminstrators));

                        // Add access rule for current user
                        security.AddAccessRule(FullControlRule(user));

                        // Add and overwrite this directory's security settings
                        Directory.SetAccessControl(path, security);
                    }
                    catch (NotImplementedException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Grants full control to the folder itself (PropagationFlags.None does not limit the rule
        /// to children) and passes it on to files and subfolders through ObjectInherit and
        /// ContainerInherit.
        /// </summary>
        static FileSystemAccessRule FullControlRule(IdentityReference user)
        {
            return new FileSystemAccessRule(user,
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow);
        }

        /// <summary>
        /// Returns true if the folder already existed or exists after CreateDirectory. Exceptions
        /// from CreateDirectory are not caught here and reach the caller.
        /// </summary>
        public static bool EnsureDirectoryExists(string path)
        {
            bool directoryExists = false;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                if (Directory.Exists(path))
                {
                    directoryExists = true;
                }
            }
            else
            {
                directoryExists = true;
            }

            return directoryExists;
        }
    }
}
