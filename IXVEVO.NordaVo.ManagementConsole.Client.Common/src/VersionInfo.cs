using System;
using System.Collections.Generic;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Provides version information about a particular version.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// Gets or sets the version sequence number.
        /// </summary>
        /// <value>The version sequence number.</value>
        public int VersionSequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        /// <value>The version number.</value>
        public string VersionNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the version.
        /// </summary>
        /// <value>The name of the version.</value>
        public string VersionName { get; set; }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the job id.
        /// </summary>
        /// <value>The job id.</value>
        public string JobId { get; set; }

        /// <summary>
        /// Gets or sets the download status of the version.
        /// </summary>
        /// <value>The download status.</value>
        public VersionExecutionStatus DownloadStatus { get; set; }

        /// <summary>
        /// Gets or sets the file detail list.
        /// </summary>
        /// <value>The file detail list.</value>
        public List<FileDetail> FileDetailList { get; set; }

        /// <summary>
        /// Gets or sets the execution status.
        /// </summary>
        /// <value>The execution status.</value>
        public VersionExecutionStatus ExecutionStatus { get; set; }

        /// <summary>
        /// Gets or sets the release date of the version.
        /// </summary>
        /// <value>The release date.</value>
        public DateTime ReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the download error info.
        /// </summary>
        /// <value>The download error info.</value>
        public NotificationErrorType DownloadErrorInfo { get; set; }

        /// <summary>
        /// Gets or sets the execution error info.
        /// </summary>
        /// <value>The execution error info.</value>
        public NotificationErrorType ExecutionErrorInfo { get; set; }

        /// <summary>
        /// Gets or sets the download retry count.
        /// </summary>
        /// <value>The download retry count.</value>
        public int DownloadRetryCount { get; set; }
        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        /// <value>The checksum.</value>
        public string Checksum { get; set; }

        /// <summary>
        ///INstall timeout
        /// </summary>
        public string InstallTimeout { get; set; }
    }
}
