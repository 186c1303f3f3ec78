/*
 * Runs a single upgrade attempt on a background task. It looks for an installer package at a fixed
 * location under the 32-bit program files folder, checks the package's signature through
 * ISdaSoftwareLoader, installs it, and deletes it on success. When ServiceBase is set, the hosting
 * service is stopped after the attempt whatever the outcome, so each service start makes one
 * attempt.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Sda.Common;
using SdaMinClient;
using System.ServiceProcess;

namespace IXVEVO.Sda.Upgrade
{
    public class SdaUpgradeController
    {
        private readonly Tracer _tracer = new Tracer("SdaUpgradeController");
        public ISdaSoftwareLoader SdaSoftwareLoader { get; set; }

        public ServiceBase ServiceBase { get; set; }

        /// <summary>
        /// Set by OnStart; OnStop waits on it, so OnStart has to run first.
        /// </summary>
        public Task Task { get; set; }

        public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

        public SdaUpgradeController(ISdaSoftwareLoader sdaSoftwareLoader)
        {
            SdaSoftwareLoader = sdaSoftwareLoader;
        }

        public void OnStart()
        {
            _tracer.Info("SdaUpgradeController.OnStart: Starting");
            Task = Task.Run(() => RunInstaller());
        }

        /// <summary>
        /// A missing or unverified package is skipped, and a failed install leaves the package in
        /// place. Exceptions are logged rather than rethrown, so the Stop call at the end is still
        /// reached.
        /// </summary>
        public void RunInstaller()
        {
            try
            {
                string installerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "IXVEVO", "HPSmartDeviceAgentUpgradeInstaller", "Service", "HPSmartDeviceAgent.msi");
                _tracer.Debug($"SdaUpgradeController.RunInstaller: Attempting to install {installerPath} ({File.Exists(installerPath)})");
                // The signature check runs only for an existing file, so the loader is never asked
                // to verify a missing path.
                if (!string.IsNullOrEmpty(installerPath) && File.Exists(installerPath) &&
                    SdaSoftwareLoader.VerifyFileSignature(installerPath))
                {
                    if (SdaSoftwareLoader.InstallFile(installerPath))
                    {
                        _tracer.Info($"SdaUpgradeController.RunInstaller: Full Install Succeeded");
                        _tracer.Debug($"SdaUpgradeController.RunInstaller: Deleting {installerPath}");
                        File.Delete(installerPath);
                    }
                    else
                    {
                        _tracer.Info($"SdaUpgradeController.RunInstaller: Full Install Failed");
                        _tracer.Debug($"SdaUpgradeController.RunInstaller: Retaining {installerPath}");
                    }
                }
                else
                {
                    _tracer.Info($"SdaUpgradeController.RunInstaller: Full Installation Skipped");
                }
            }
            catch (IOException e)
            {
                _tracer.Error($"SdaUpgradeController.RunInstaller: Caught IOException {e.Message}");
            }
            catch (Exception e)
            {
                _tracer.Error($"SdaUpgradeController.RunInstaller: Caught Exception {e.Message}");
            }

            // Null when started from Program in debug mode; there the process ends once Main's
            // wait on the task returns.
            ServiceBase?.Stop();
        }

        public void OnStop()
        {
            _tracer.Info($"SdaUpgradeController.OnStop: Stopping");
            CancellationTokenSource.Cancel();
            // Waits at most 5000 ms; if the attempt is still running, OnStop returns anyway.
            Task.Wait(5000);
        }
    }
}
