using System;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract;
using IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.NordaVo.MC.ExecuterService.Tests
{
    /// <summary>
    /// The executer's jobs, called on its pipe service object as the client service's pipe calls would arrive.
    /// </summary>
    public class ExecuterServiceTests
    {
        private const string RegistryPath = "SOFTWARE\\IXVEVO\\NORDAVOEXECUTERTESTS";
        private static readonly string Library = AppDomain.CurrentDomain.BaseDirectory + "COMMANDLIBRARY";
        private static readonly string Downloads = AppDomain.CurrentDomain.BaseDirectory + "DOWNLOADS";
        private readonly IServerToExecuterMessagesServiceContract executer = CommunicationManager.CommunicationManagerInstance;

        public ExecuterServiceTests()
        {
            Directory.CreateDirectory(Library);
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryPath))
            {
                key.SetValue("Installation_Status", Installation_Status.InProgress.ToString());
                key.SetValue("Backup_Restore_Status", Backup_Restore_Status.InProgress.ToString());
            }
        }

        /// <summary>
        /// Writes a shell script that records its arguments, one a line, in the given file.
        /// </summary>
        private static string WriteScript(string path, string output)
        {
            File.WriteAllText(path, "#!/bin/sh\nprintf '%s\\n' \"$@\" > '" + output + ".tmp'\nmv '" + output + ".tmp' '" + output + "'\n");
            using (var chmod = System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"")) chmod.WaitForExit();
            if (File.Exists(output)) File.Delete(output);
            return output;
        }

        private static string[] WaitForLines(string file)
        {
            for (int i = 0; i < 100 && !File.Exists(file); i++) Thread.Sleep(100);
            return File.Exists(file) ? File.ReadAllLines(file) : null;
        }

        private static string RegistryValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryPath)) return (string)key.GetValue(name);
        }

        [Fact]
        public void UpdatePackageRunThatFailsIsRecordedInTheRegistry()
        {
            // The installer starts, but no client service hosts the Server pipe here, so its report fails: the run ends
            // in the failure record.
            var package = Downloads;
            Directory.CreateDirectory(package);
            WriteScript(Path.Combine(package, "setup.exe"), Path.Combine(package, "ran.txt"));

            executer.SendStartExecuterServiceNotification(package);

            for (int i = 0; i < 100 && RegistryValue("Installation_Status") != Installation_Status.Completed_Failure.ToString(); i++) Thread.Sleep(100);
            Assert.Equal(Installation_Status.Completed_Failure.ToString(), RegistryValue("Installation_Status"));
            Assert.Equal(Backup_Restore_Status.Backup_Completed_Failure.ToString(), RegistryValue("Backup_Restore_Status"));
        }

        [Fact]
        public void UpdatePackageOutsideTheDownloadFolderIsNotRun()
        {
            var package = Path.Combine(Path.GetTempPath(), "nordavo-package-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(package);
            var output = WriteScript(Path.Combine(package, "setup.exe"), Path.Combine(package, "ran.txt"));

            executer.SendStartExecuterServiceNotification(package);

            // The refusal ends in the failure record; an installer that ran would have written its file by then.
            for (int i = 0; i < 100 && RegistryValue("Installation_Status") != Installation_Status.Completed_Failure.ToString(); i++) Thread.Sleep(100);
            Thread.Sleep(500);
            Assert.Contains("The installation package must be located inside the download folder.", Log());
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void LibraryScriptGetsTheSixArguments()
        {
            var output = WriteScript(Path.Combine(Library, "diag.sh"), Path.Combine(Library, "diag.out"));

            executer.SendExternalCommandToExecute(new ExternalCommandExecuterDataContract
            {
                FileName = "diag.sh", CommandGuid = "g-1", Parameters = " a \"b\" ", CommandInvokeType = CommandInvokeType.COMMAND
            });

            Assert.Equal(new[] { "g-1", "a \"b\"", "COMMAND", "diag.sh", Library, "[EMPTY]" }, WaitForLines(output));
        }

        [Fact]
        public void ScriptOutsideTheLibraryIsNotRun()
        {
            var outside = Path.Combine(Path.GetDirectoryName(Library), "outside.sh");
            var output = WriteScript(outside, outside + ".out");

            executer.SendExternalCommandToExecute(new ExternalCommandExecuterDataContract
            {
                FileName = "../outside.sh", CommandGuid = "g-2", Parameters = "", CommandInvokeType = CommandInvokeType.COMMAND
            });

            // The refusal is logged before the call returns; a script that ran would have been started by then.
            Assert.Contains("Running exe file:The command file must be located inside the command library folder.", Log());
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void StoppingAServiceThatIsNotThereFailsToTheCallerOfThePipe()
        {
            for (int i = 0; i < 100 && !Log().Contains("End::ExecuterService:OpenPipe()"); i++) Thread.Sleep(100);
            var pipe = new System.ServiceModel.ChannelFactory<IServerToExecuterMessagesServiceContract>(
                LocalPipe.Endpoint<IServerToExecuterMessagesServiceContract>("net.pipe://localhost/ExecuterClient")).CreateChannel();

            Assert.Throws<System.ServiceModel.FaultException>(() => pipe.StopService("NordaVoNoSuchService"));
        }

        private static string Log()
        {
            using (var reader = new StreamReader(new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NordaVoExecuter.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
