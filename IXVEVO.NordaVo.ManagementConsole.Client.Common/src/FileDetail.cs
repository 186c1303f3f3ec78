namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
   /// <summary>
   /// Progress record for one file transfer. The constructor sets every string to empty, so none is
   /// null until a caller assigns one.
   /// </summary>
   public class FileDetail
    {
        public FileDetail()
        {
            LocalName=string.Empty;
            RemoteName=string.Empty;
            CompletedStatus = false;
            ProgressStatus = string.Empty;
        }

        /// <summary>
        /// Gets or sets Local File Name
        /// </summary>
        public string LocalName { get; set; }
        /// <summary>
        /// Gets or sets Remote File Name
        /// </summary>
        public string RemoteName { get; set; }
        /// <summary>
        /// Gets or sets completedStatus
        /// </summary>
        public bool CompletedStatus { get; set; }
        /// <summary>
        /// Gets or sets ProgressStatus
        /// </summary>
        public string ProgressStatus { get; set; }
    }
}
