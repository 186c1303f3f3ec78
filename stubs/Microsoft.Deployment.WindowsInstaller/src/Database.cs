// Stand-in for WiX DTF's Database, DatabaseOpenMode and InstallerException (Microsoft.Deployment.WindowsInstaller,
// which no registry serves; its msi.dll is Windows-only). A database is opened read-only and its tables are read with
// Debian's msitools: `msiinfo export <file> <table>`, whose IDT text (three header lines, then tab-separated rows) is
// parsed here.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public enum DatabaseOpenMode
    {
        ReadOnly = 0,
    }

    public class InstallerException : Exception
    {
        public InstallerException(string message)
            : base(message)
        {
        }
    }

    public class Database : IDisposable
    {
        public Database(string filePath, DatabaseOpenMode mode)
        {
            if (!File.Exists(filePath))
            {
                throw new InstallerException("The database " + filePath + " could not be opened.");
            }

            this.FilePath = filePath;
        }

        public string FilePath { get; }

        public void Dispose()
        {
        }

        /// <summary>The rows of a table, each its column values in order, read by msiinfo.</summary>
        internal IEnumerable<string[]> ReadTable(string table)
        {
            var start = new ProcessStartInfo("msiinfo", $"export \"{this.FilePath}\" {table}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            string output, error;
            int exitCode;
            try
            {
                using (var process = Process.Start(start))
                {
                    var errorTask = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();
                    error = errorTask.Result;
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                throw new InstallerException("msiinfo (msitools) could not be run: " + ex.Message);
            }

            if (exitCode != 0)
            {
                throw new InstallerException($"Reading table {table} of {this.FilePath} failed: {error.Trim()}");
            }

            // IDT escapes a value's tab, line feed and carriage return as 0x15, 0x19 and 0x11.
            return output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(3)
                .Select(line => line.Split('\t').Select(v => v.Replace('\x15', '\t').Replace('\x19', '\n').Replace('\x11', '\r')).ToArray())
                .ToList();
        }
    }
}
