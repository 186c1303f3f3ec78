using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Carries no data; the request type alone says what to do.
    /// </summary>
    public class CheckDnsRequest
    {
    }

    public class CheckDnsResponse
    {
        public DnsResultType DnsResultType { get; set; }

        public State State { get; set; }
    }

    /// <summary>
    /// Ok is zero, so an unset result reads as Ok.
    /// </summary>
    public enum DnsResultType
    {
        Ok,
        Mismatch,
        TimedOut
    }

    public class ConnectorRestartRequest
    {
        public string CorrelationId { get; set; }

        public int Delay { get; set; }
    }

    public class ConnectorRestartResponse
    {
        public string OperationResult { get; set; }

        public ErrorDetails Details { get; set; }
    }

    public class ConnectorUpgradeV2Request
    {
        public string CorrelationId { get; set; }

        public string InstallerArguments { get; set; }

        public string InstallerLocation { get; set; }
    }

    public class ConnectorUpgradeV2Response
    {
        public string OperationResult { get; set; }

        public ErrorDetails Details { get; set; }
    }

    public class ConnectorSettingsRequest
    {
        public string RequestUrl { get; set; }
    }

    public class ConnectorSettingsResponse
    {
        public State State { get; set; }
    }

    public class RetrieveConnectorSettingsRequest
    {
    }

    public class UpdateConnectorSettingsRequest
    {
    }

    public class RetrieveConnectorSettingsResponse
    {
    }

    public class RetrieveLogFilesRequest
    {
        public string CustomerId { get; set; }

        /// <summary>
        /// The date is kept as text, so its format is whatever sender and receiver use.
        /// </summary>
        public string Date { get; set; }

        public Collection<string> Files { get; set; }

        public string PutLogFileUrl { get; set; }
    }

    public class RetrieveLogFilesResponse
    {
        public List<string> FilesDownloaded { get; set; }

        public State State { get; set; }
    }

    public class RetrievedFile
    {
        public string CustomerId { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Holds the whole file in memory as one array.
        /// </summary>
        public byte[] Content { get; set; }

        public string Date { get; set; }
    }
}
