/*
 * Keeps the lines of one text file in memory and rereads them only when the file's last write time
 * is not older than the time of the last successful read. On each get, Contents compares
 * AccessedTime with ModifiedTime, calls ReadFileContents when needed, and returns a read-only
 * wrapper over the cached list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace IXVEVO.Fms.Proxy
{
    public class CachedFile
    {
        private List<string> _contents;

        public string FileName { get; private set; }

        private DateTime AccessedTime { get; set; }

        public CachedFile(string fileName)
        {
            this.FileName = fileName;
            // MinValue makes the first Contents access read the file. A missing file also reports
            // MinValue, so it is checked again on every access and yields an empty list.
            this.AccessedTime = DateTime.MinValue;
            this._contents = new List<string>();
        }

        public ReadOnlyCollection<string> Contents
        {
            get
            {
                if (this.AccessedTime.Ticks <= this.ModifiedTime.Ticks)
                {
                    this._contents = this.ReadFileContents();
                }

                return this._contents.AsReadOnly();
            }
        }

        private DateTime ModifiedTime
        {
            get
            {
                return File.Exists(this.FileName) ? File.GetLastWriteTime(this.FileName) : DateTime.MinValue;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]

        private List<string> ReadFileContents()
        {
            var result = new List<string>();
            
            try
            {
                if (File.Exists(this.FileName))
                {
                    using (var file = new StreamReader(this.FileName))
                    {
                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            result.Add(line);
                        }

                        // This is set only after a full read. A read that throws keeps the old
                        // time and is retried on the next access, and it still returns the lines
                        // read before the failure.
                        this.AccessedTime = DateTime.Now;
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
