/*
 * Implements ISdaSoftwareLoader by handing signature checks to an IMsiVerifier and running the
 * Windows Installer executable for installs and uninstalls. An install writes a verbose log and
 * waits up to 30 seconds. Its success depends on whether the exit code could be read, not on the
 * code's value. FindInstallFile picks a file from the installers folder that DirectoryFinder
 * provides and turns the caught failures into an empty string.
 */
using System;
using System.IO;
using System.Diagnostics;
using IXVEVO.Sda.Common;
using System.Linq;

namespace SdaMinClient
{
    public class SdaSoftwareLoader : ISdaSoftwareLoader
    {
        private static readonly Tracer Logger = new Tracer("SdaSoftwareLoader");

        public string FileExtension { get; set; } = "*.msi";

        public bool LogInstallations
        {
            get;
            set;
        }

        public IMsiVerifier MsiVerifier { get; set; }

        public SdaSoftwareLoader (IMsiVerifier msiVerifier)
        {
            MsiVerifier = msiVerifier;
        }

        public string FindInstallFile(string path)
        {
            return FindInstallFile(path, string.Empty);
        }

        /// <summary>
        /// Returns the full path of the first file whose name contains partialFilename, using an
        /// ordinal, case-sensitive match. When partialFilename is empty, it returns the first file
        /// listed, in whatever order GetFiles yields. If DirectoryFinder gives null or an empty
        /// string, the DirectoryInfo constructor throws, and the catch blocks below turn that into
        /// string.Empty.
        /// </summary>
        public string FindInstallFile(string path, string partialFilename)
        {
            try
            {
                Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Attempting to find file with {path} {partialFilename}");
                DirectoryInfo directory = new DirectoryInfo(DirectoryFinder.GetDynamicInstallersDirectory());
                Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Directory Searching {directory.FullName}");
                #pragma warning disable S3358 // used for getting installers
                // GetFiles without a pattern lists every file, whatever its extension.
                var installFileInfo = directory.GetFiles();
                if (installFileInfo.Length == 0)
                {
                    Logger.Debug($"SdaSoftwareLoader.FindInstallFile: No Files in Directory");
                    return string.Empty;
                }
                if (string.IsNullOrEmpty(partialFilename))
                {
                    return installFileInfo.FirstOrDefault()?.FullName;
                }
                else
                {
                    foreach (var file in installFileInfo)
                    {
                        if (file.Name.Contains(partialFilename))
                        {
                            Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Found {partialFilename}");
                            return file.FullName;
                        }
                    }
                }
                Logger.Debug($"SdaSoftwareLoader.FindInstallFile: Not Found {partialFilename}");
                return string.Empty;
                #pragma warning disable S3358
            }
            catch (DirectoryNotFoundException e)
            {
                Logger.Error($"FindInstallFile: DirectoryNotFoundException", e);
            }
            catch (IOException e)
            {
                Logger.Error($"FindInstallFile: Exception: ", e);
            }
            catch (ArgumentNullException e)
            {
                Logger.Error($"FindInstallFile: ArgumentNullException: ", e);
            }
            catch (ArgumentException e)
            {
                Logger.Error($"FindInstallFile: ArgumentException: ", e);
            }
            catch (System.Security.SecurityException e)
            {
                Logger.Error($"FindInstallFile: SecurityException", e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Short-circuits, so the verifier is called only for a non-empty path to an existing file.
        /// </summary>
        public bool VerifyFileSignature(string fileName)
        {
            return (!string.IsNullOrEmpty(fileName) && File.Exists(fileName)
                && MsiVerifier.ValidateFile(fileName));
        }

        /// <summary>
        /// Returns false for a missing file or for any exception. Otherwise it starts msiexec with
        /// /i and returns true once the exit code can be read, whatever that code is. If msiexec is
        /// still running after 30 s, reading ExitCode throws InvalidOperationException, which the
        /// catch turns into false while the install keeps going.
        /// </summary>
        public bool InstallFile(string fileName)
        {
            try
            {
                Logger.Debug($"SdaSoftwareLoader.InstallFile: Attempting to install {fileName}");
                if (!File.Exists(fileName))
                {
                    Logger.Info($"SdaSoftwareLoader.InstallFile: {fileName} does not exist");
                    return false;
                }

                // Set on every call, so the logging switch is always added.
                LogInstallations = true;

                // For C:\p\a.msi this gives /i "C:\p\a.msi" /L* install.log. The log path is
                // relative, so the file lands in the working directory that msiexec inherits from
                // this process.
                var installerArgs = $"/i \"{fileName}\"" + (LogInstallations ? " /L* install.log" : string.Empty);
                Logger.Debug($"SdaSoftwareLoader.InstallFile: Args: {installerArgs}");
                var processInfo = new ProcessStartInfo(@"C:\Windows\System32\msiexec.exe")
                {
                    Arguments = installerArgs,
                    CreateNoWindow = true
                };
                #pragma warning disable S4036 // used for installing sda
                using (var installer = new Process {StartInfo = processInfo})
                #pragma warning restore S4036
                {
                    installer.Start();

                    installer.WaitForExit(30000);
                    Logger.Debug($"SdaSoftwareLoader.InstallFile: Exit code {installer.ExitCode}");
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"SdaSoftwareLoader.InstallFile: Exception caught attempting to install {fileName}", e);
                return false;
            }
        }

        /// <summary>
        /// Runs msiexec /x with /qn (no UI) for the product code. Double quotes are stripped so the
        /// value cannot close the quoted argument, and a null code yields an empty quoted argument.
        /// It waits up to 30 s and only logs failures.
        /// </summary>
        public void UninstallPackage(string productCode)
        {
            Logger.Info($"SdaSoftwareLoader.UninstallPackage: Attempting to uninstall {productCode}");
            try
            {
                var processInfo = new ProcessStartInfo(@"C:\Windows\System32\msiexec.exe")
                {
                    Arguments = $"/x \"{productCode?.Replace("\"", string.Empty)}\" /qn",
                    CreateNoWindow = true
                };
                #pragma warning disable S4036 // used for uninstalling sda
                var proc = Process.Start(processInfo);
                #pragma warning restore S4036
                proc?.WaitForExit(30000);
            }
            catch (Exception e)
            {
                Logger.Error($"SdaSoftwareLoader.UninstallPackage: Exception caught attempting to uninstall {productCode}", e);
            }
        }
    }
}
