using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.Sda.Common;
using IXVEVO.Sda.Upgrade;
using Xunit;

namespace SdaUpgradeService.Tests
{
    public class SdaUpgradeControllerTests : IDisposable
    {
        private sealed class FakeLoader : ISdaSoftwareLoader
        {
            public bool Verified { get; set; }
            public bool Installs { get; set; } = true;
            public List<string> Installed { get; } = new List<string>();

            public bool VerifyFileSignature(string fileName) => Verified;

            public bool InstallFile(string fileName)
            {
                // Every attempt is recorded, even a failing one, so the failed-install test can
                // see the package was tried exactly once.
                Installed.Add(fileName);
                return Installs;
            }
        }

        // The controller looks for the package at a fixed place under Program Files (x86).
        private static readonly string PackagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
            "IXVEVO", "HPSmartDeviceAgentUpgradeInstaller", "Service", "HPSmartDeviceAgent.msi");

        public SdaUpgradeControllerTests()
        {
            // The fixed folder may not exist yet on a test machine.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(PackagePath)));
            File.WriteAllText(PackagePath, "package");
        }

        public void Dispose()
        {
            // The unverified and failed-install cases leave the package behind, so it is removed
            // here to keep tests independent.
            if (File.Exists(PackagePath)) File.Delete(PackagePath);
        }

        private static void Run(FakeLoader loader)
        {
            var controller = new SdaUpgradeController(loader);
            controller.OnStart();
            // OnStart returns before the work is done, so the test waits up to ten seconds on the
            // controller's Task and fails on timeout.
            Assert.True(controller.Task.Wait(10000));
        }

        [Fact]
        public void VerifiedPackageIsInstalledAndDeleted()
        {
            var loader = new FakeLoader { Verified = true };
            Run(loader);
            Assert.Equal(new[] { PackagePath }, loader.Installed);
            Assert.False(File.Exists(PackagePath));
        }

        [Fact]
        public void UnverifiedPackageIsLeftAlone()
        {
            var loader = new FakeLoader { Verified = false };
            Run(loader);
            Assert.Empty(loader.Installed);
            Assert.True(File.Exists(PackagePath));
        }

        [Fact]
        public void FailedInstallKeepsThePackage()
        {
            var loader = new FakeLoader { Verified = true, Installs = false };
            Run(loader);
            Assert.Single(loader.Installed);
            Assert.True(File.Exists(PackagePath));
        }
    }
}
