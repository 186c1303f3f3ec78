// Stand-in for WiX DTF's LINQ database (Microsoft.Deployment.WindowsInstaller.Linq, which no registry serves): the
// Property table as records, read through Database (msitools).
namespace Microsoft.Deployment.WindowsInstaller.Linq
{
    using System.Collections.Generic;
    using System.Linq;

    public class QDatabase : Database
    {
        public QDatabase(string filePath, DatabaseOpenMode mode)
            : base(filePath, mode)
        {
        }

        public IEnumerable<Property_> Properties => this.ReadTable("Property").Select(row => new Property_ { Property = row[0], Value = row.Length > 1 ? row[1] : string.Empty });
    }

    /// <summary>A row of the Property table.</summary>
    public class Property_
    {
        public string Property { get; set; }

        public string Value { get; set; }
    }
}
