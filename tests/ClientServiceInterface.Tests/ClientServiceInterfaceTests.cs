using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.NordaVo.ManagementConsole.ClientServiceInterface.Tests
{
    /// <summary>
    /// The -EC verb, run through the program's Main on a command library made here.
    /// </summary>
    public class ClientServiceInterfaceTests
    {
        private static readonly string Library = AppDomain.CurrentDomain.BaseDirectory + "COMMANDLIBRARY";
        private static readonly string Output = Path.Combine(Library, "diag.out");

        public ClientServiceInterfaceTests()
        {
            Directory.CreateDirectory(Library);
            // Written before every test, so each run starts from the value "0" whatever an earlier
            // run left under this key.
            using (var key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\IXVEVO\\NORDAVOCLIENTINTERFACETESTS"))
            {
                key.SetValue("InstallTypeSWOnly", "0");
            }

            // The script records its arguments only after a second, so a caller that does not wait finds no file.
            var script = Path.Combine(Library, "diag.sh");
            File.WriteAllText(script, "#!/bin/sh\nsleep 1\nprintf '%s\\n' \"$@\" > '" + Output + "'\n");
            // Without the execute bit the shebang line cannot start the script.
            using (var chmod = System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"")) chmod.WaitForExit();
            string checkSum;
            using (var sha = SHA512.Create()) checkSum = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(script))).Replace("-", string.Empty);
            // SHA-512 gives 64 bytes, which is 128 hex digits once the dashes are gone. SETCRL
            // names the same script with 128 zeros, a checksum of the right length that does not
            // match.
            new XDocument(new XElement("Commands",
                new XElement("Command", new XAttribute("Name", "SYSTEMDIAGNOSIS"), new XAttribute("FileName", "diag.sh"), new XAttribute("CheckSum", checkSum)),
                new XElement("Command", new XAttribute("Name", "SETCRL"), new XAttribute("FileName", "diag.sh"), new XAttribute("CheckSum", new string('0', 128))),
                new XElement("Command", new XAttribute("Name", "DIAGNOSE"), new XAttribute("FileName", "diag.sh"), new XAttribute("CheckSum", checkSum))))
                .Save(Library + "\\CommandLibrary.xml"); // the name the command processor reads
            // The refusal and failure tests check that this file is absent, so a file left by an
            // earlier test must not survive into the next.
            if (File.Exists(Output)) File.Delete(Output);
        }

        [Fact]
        public void ExecuteCommandRunsTheLibraryScriptAndWaitsForIt()
        {
            Assert.Equal(0, ClientServiceInterface.Main(new[] { "-EC", "SYSTEMDIAGNOSIS", "all users", "STANDALONE", "[EMPTY]" }));

            // One line per script argument. Main's third and fourth arguments come second and
            // third, and its fifth comes last. Between them are the script's file name and library
            // folder, all after a leading "[EMPTY]".
            Assert.Equal(new[] { "[EMPTY]", "all users", "STANDALONE", "diag.sh", Library, "[EMPTY]" }, File.ReadAllLines(Output));
        }

        [Fact]
        public void TrayExecuteHandsItsSessionToTheScript()
        {
            // The tray's command line: -EC <Name> "<param>" SYSTEMTRAY "<user+session>".
            Assert.Equal(0, ClientServiceInterface.Main(new[] { "-EC", "SYSTEMDIAGNOSIS", "[EMPTY]", "SYSTEMTRAY", "user1" }));

            Assert.Equal(new[] { "[EMPTY]", "[EMPTY]", "SYSTEMTRAY", "diag.sh", Library, "user1" }, File.ReadAllLines(Output));
        }

        [Fact]
        public void CommandOrInvokeTypeOutsideTheWhitelistIsRefused()
        {
            // Main waits for a script it runs, so each refusal is final when Main has printed it and returned.
            Assert.Contains("'DIAGNOSE' is not recognized argument", Run(0, "-EC", "DIAGNOSE", "[EMPTY]", "STANDALONE", "[EMPTY]"));
            // Only the exact invoke type SYSTEMTRAY is accepted, as the tray test shows.
            Assert.Contains("'Tray' is not recognized argument", Run(0, "-EC", "SYSTEMDIAGNOSIS", "[EMPTY]", "Tray", "user1"));

            Assert.False(File.Exists(Output));
        }

        [Fact]
        public void ScriptWhoseChecksumDiffersOrCommandNotInLibraryFails()
        {
            // Library failures exit with 100, whereas the argument refusals exit with 0.
            Assert.Contains("Checksum validation failed!", Run(100, "-EC", "SETCRL", "[EMPTY]", "STANDALONE", "[EMPTY]"));
            Assert.Contains("Specified command not found in library", Run(100, "-EC", "RESTARTSERVER", "[EMPTY]", "STANDALONE", "[EMPTY]"));

            Assert.False(File.Exists(Output));
        }

        /// <summary>
        /// Console.Out is process-wide, so it is put back in finally even when the exit-code
        /// assertion throws.
        /// </summary>
        private static string Run(int exitCode, params string[] args)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(exitCode, ClientServiceInterface.Main(args));
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }
    }
}
