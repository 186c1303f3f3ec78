// Stand-in for the device library EapDeviceLib: its set-up (the directories it works in) and the
// stand-in's own data file, EapDeviceLib.data: the supported models, and the table that maps an
// MCO name to the device's OID. The identity items are the printer's standard MIB values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("McoTranslation")]

namespace EapDeviceLib
{
    public static class EapDeviceManager
    {
        private static readonly object Sync = new object();
        private static string configDirectory;
        private static DeviceTable table;

        /// <summary>
        /// Sets the directories the library works in: its data file is read from configDirectory, or
        /// from the library's own directory when that is null. The stand-in writes no data or log files.
        /// </summary>
        public static void InitializeDirectories(string configDirectory, string dataDirectory, string logDirectory)
        {
            lock (Sync)
            {
                EapDeviceManager.configDirectory = configDirectory;
                table = null;
            }
        }

        internal static DeviceTable Table
        {
            get
            {
                lock (Sync)
                {
                    // The code base is where the library was loaded from, also when a test host shadow-copies it.
                    var directory = configDirectory ?? Path.GetDirectoryName(new Uri(typeof(EapDeviceManager).Assembly.CodeBase).LocalPath);
                    return table ?? (table = DeviceTable.Load(Path.Combine(directory, "EapDeviceLib.data")));
                }
            }
        }
    }

    /// <summary>One device item: the OID an MCO name stands for and the SNMP type a set sends.</summary>
    internal class DeviceItem
    {
        public DeviceItem(string oid, string setType)
        {
            Oid = oid;
            SetType = setType;
        }

        public string Oid { get; }

        public string SetType { get; }

        /// <summary>The named values of an Integer item (e.g. PowerCycleReset=4), which a set may send by name.</summary>
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal class DeviceTable
    {
        // The printer's standard MIB: host resources, printer MIB, interfaces, entity MIB.
        internal const string ModelOid = "1.3.6.1.2.1.25.3.2.1.3.1";
        internal const string SerialNumberOid = "1.3.6.1.2.1.43.5.1.1.17.1";
        internal const string MacAddressOid = "1.3.6.1.2.1.2.2.1.6.1";
        internal const string FirmwareOid = "1.3.6.1.2.1.47.1.1.1.1.9.1";

        private readonly Dictionary<string, DeviceItem> items = new Dictionary<string, DeviceItem>(StringComparer.OrdinalIgnoreCase)
        {
            { "DeviceModel", new DeviceItem(ModelOid, "OctetString") },
            { "SerialNumber", new DeviceItem(SerialNumberOid, "OctetString") },
            { "MacAddress", new DeviceItem(MacAddressOid, "OctetString") },
            { "DeviceFirmwareVersion", new DeviceItem(FirmwareOid, "OctetString") },
        };

        public List<string> Models { get; } = new List<string>();

        /// <summary>The device item of an MCO name; null for a name outside the table.</summary>
        public DeviceItem Find(string mcoName)
        {
            return mcoName != null && items.TryGetValue(mcoName, out DeviceItem item) ? item : null;
        }

        internal static DeviceTable Load(string path)
        {
            var table = new DeviceTable();
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)))
            {
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "model")
                {
                    table.Models.Add(line.Substring(5).Trim());
                }
                else if (parts.Length >= 2)
                {
                    var item = table.items[parts[0]] = new DeviceItem(parts[1].TrimStart('.'), parts.Length > 2 ? parts[2] : "OctetString");
                    foreach (var named in parts.Skip(3).Select(p => p.Split('=')).Where(p => p.Length == 2))
                    {
                        item.Values[named[0]] = named[1];
                    }
                }
                else
                {
                    throw new InvalidDataException("Line without an OID in " + path + ": " + line);
                }
            }
            return table;
        }
    }
}
