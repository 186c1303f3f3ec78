// Stand-in for WiX DTF (Microsoft.Deployment.WindowsInstaller, .Linq): only what the Connector calls, an MSI
// database opened read-only and its Property table. The reading is handed on to msitools
// (`msiinfo export <file> Property`), which must be installed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum DatabaseOpenMode
    {
        ReadOnly = 0
    }

    public class InstallerException : Exception
    {
        public InstallerException(string message) : base(message)
        {
        }
    }
}

namespace Microsoft.Deployment.WindowsInstaller.Linq
{
    /// <summary>
    /// One row of the Property table.
    /// </summary>
    public class PropertyRow
    {
        public string Property { get; set; }

        public string Value { get; set; }
    }

    public class QDatabase : IDisposable
    {
        private readonly string filePath;

        public QDatabase(string filePath, DatabaseOpenMode mode)
        {
            if (!File.Exists(filePath))
            {
                throw new InstallerException("The MSI database " + filePath + " does not exist.");
            }

            this.filePath = filePath;
        }

        /// <summary>
        /// The rows of the Property table, read when enumerated.
        /// </summary>
        public IEnumerable<PropertyRow> Properties
        {
            get
            {
                // msiinfo prints the column names, the column types and the table name, then one row a line.
                string[] lines = Export("Property").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                for (int i = 3; i < lines.Length; i++)
                {
                    int tab = lines[i].IndexOf('\t');
                    if (tab > 0)
                    {
                        yield return new PropertyRow { Property = lines[i].Substring(0, tab), Value = lines[i].Substring(tab + 1) };
                    }
                }
            }
        }

        private string Export(string table)
        {
            var start = new ProcessStartInfo("msiinfo")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Arguments = "export \"" + filePath + "\" " + table;
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InstallerException("msiinfo could not read " + filePath + ": " + error.Trim());
                }

                return output;
            }
        }

        public void Dispose()
        {
        }
    }
}
