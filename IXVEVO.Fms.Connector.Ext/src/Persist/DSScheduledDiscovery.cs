/*
 * Converts a ScheduledDiscovery to and from a shape suited to storage. Enums become their names as
 * strings, address ranges become start/end pairs, and the elapsed TimeSpan becomes a nullable
 * count of seconds. The constructor maps the domain object in, and ToScheduledDiscovery maps it
 * back, turning any enum string it cannot parse into Unknown. Settings, Results and IPRanges start
 * as empty instances, so a record built from null input or with missing sections still converts
 * back.
 */
namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IXVEVO.Fms.Connector.Ext.Discovery;

    public class DSScheduledDiscovery
    {
        public DSScheduledDiscovery()
        {
        }

        public DSScheduledDiscovery(ScheduledDiscovery discovery)
        {
            if (discovery == null)
            {
                // A null discovery leaves Id at 0 and keeps Settings and Results as their empty
                // defaults.
                return;
            }

            this.Id = discovery.ScheduleId;

            if (discovery.Settings != null)
            {
                this.Settings = new DSDiscoverySettings
                                    {
                                        DiscoveryType = discovery.Settings.DiscoveryType.ToString(),
                                        Recurrence = discovery.Settings.Recurrence.ToString(),
                                    };

                if (discovery.Settings.AddressRanges != null)
                {
                    // Select has no ToList after it, so IPRanges holds a lazy projection over the
                    // source AddressRanges that runs again on each enumeration.
                    this.Settings.IPRanges = discovery.Settings.AddressRanges.Select(
                        r => new DSAddressRange { Start = r.StartAddress, End = r.EndAddress });
                }
            }

            if (discovery.Info != null)
            {
                // An ElapsedTime of 90 seconds is stored as ElapsedSec 90.0, and a null
                // ElapsedTime stays null.
                this.Results = new DSDiscoveryResults
                                   {
                                       DevicesFoundCount = discovery.Info.DeviceFound,
                                       ElapsedSec = discovery.Info.ElapsedTime?.TotalSeconds,
                                       LastRun = discovery.Info.LastRun,
                                       NextRun = discovery.Info.NextRun
                                   };
            }
        }

        public int Id { get; set; }

        public DSDiscoverySettings Settings { get; set; } = new DSDiscoverySettings();

        public DSDiscoveryResults Results { get; set; } = new DSDiscoveryResults();

        public DateTime? InsertTime { get; set; }

        public DateTime? UpdateTime { get; set; }

        public ScheduledDiscovery ToScheduledDiscovery()
        {
            DiscoveryType discoveryType;
            // Enum.TryParse fails on null or unrecognized text, such as a DiscoveryType left null
            // in a default-built record, and the value then falls back to DiscoveryType.Unknown.
            if (!Enum.TryParse(this.Settings.DiscoveryType, out discoveryType))
            {
                discoveryType = DiscoveryType.Unknown;
            }

            DiscoveryRecurrence recurrence;
            if (!Enum.TryParse(this.Settings.Recurrence, out recurrence))
            {
                recurrence = DiscoveryRecurrence.Unknown;
            }

            ScheduledDiscovery discovery = new ScheduledDiscovery
            {
                ScheduleId = this.Id,
                Settings = new DeviceDiscoverySettings
                {
                    DiscoveryType = discoveryType,
                    Recurrence = recurrence,
                    AddressRanges = this.Settings.IPRanges.Select(
                        r => new IPAddressRange { StartAddress = r.Start, EndAddress = r.End }).ToList()
                },
                Info = new DiscoveryScheduleInfo
                {
                    DeviceFound = this.Results.DevicesFoundCount,
                    ElapsedTime = this.Results.ElapsedSec == null
                                      ? (TimeSpan?)null
                                      : TimeSpan.FromSeconds(this.Results.ElapsedSec.Value),
                    LastRun = this.Results.LastRun,
                    NextRun = this.Results.NextRun
                }
            };

            return discovery;
        }
    }

    public class DSDiscoverySettings
    {
        public string DiscoveryType { get; set; }

        public string Recurrence { get; set; }

        /// <summary>
        /// Defaults to an empty list, so ToScheduledDiscovery can project it even when no ranges
        /// were ever set.
        /// </summary>
        public IEnumerable<DSAddressRange> IPRanges { get; set; } = new List<DSAddressRange>();
    }

    public class DSAddressRange
    {
        public string Start { get; set; }

        public string End { get; set; }
    }

    public class DSDiscoveryResults
    {
        public DateTime? NextRun { get; set; }

        public DateTime? LastRun { get; set; }

        public int DevicesFoundCount { get; set; }

        public double? ElapsedSec { get; set; }
    }
}
