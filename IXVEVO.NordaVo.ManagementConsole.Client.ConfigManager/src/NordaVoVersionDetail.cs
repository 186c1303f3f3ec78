/*
 * Keeps an in-memory list of update versions, each with a download status and an installation
 * status, and mirrors it into an XML status file under the directory named by the ConfigFilePath
 * app setting. CreateVersionStatusXml writes the whole document from the list.
 * LoadVersionStatusXml rebuilds the list and both overall statuses from the file.
 * UpdateVersionStatusXml and the two overall-status methods edit the already built document in
 * place and save it again. The query methods walk VersionInfoList in its stored order to find the
 * version that is downloading, installing or due next; each public method takes one static lock,
 * so calls on all instances take turns while each instance keeps its own document.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;

namespace IXVEVO.NordaVo.ManagementConsole.Client.ConfigManager
{

    public class NordaVoVersionDetail
    {
        /// <summary>
        /// Starts with a backslash because it is joined to the directory by plain string
        /// concatenation rather than Path.Combine; a directory text that already ends in a
        /// backslash therefore gives a doubled separator.
        /// </summary>
        const string VERSIONXMLNAME = "\\NordaVoVersionStatus.xml";
        /// <summary>
        /// Built from the static directory by an instance field initializer; static initializers
        /// run before the first instance is constructed, so xmlFileDirectory is already set here
        /// even though it is declared further down.
        /// </summary>
        string xmlFilePath = xmlFileDirectory + VERSIONXMLNAME;
        /// <summary>
        /// Static, so one lock is shared by every instance in the process; calls on two different
        /// instances still wait for each other even though they touch separate documents and lists.
        /// </summary>
        static object syncRootLockInstance = new Object();
        /// <summary>
        /// The in-memory copy of the status file. It stays null until CreateVersionStatusXml runs
        /// or LoadVersionStatusXml finds the file, and the update methods dereference it directly
        /// once they reach it, so calling them first ends in an exception that their catch blocks
        /// log and rethrow.
        /// </summary>
        System.Xml.Linq.XDocument xdocNordaVoVersion;
        /// <summary>
        /// Application base directory followed by the upper-cased ConfigFilePath setting; a base of
        /// C:\App\ and a setting of config give C:\App\CONFIG, and the file path becomes
        /// C:\App\CONFIG\NordaVoVersionStatus.xml. If the setting is absent, ToUpper is called on
        /// null during type initialization and no instance can be created.
        /// </summary>
        static string xmlFileDirectory = AppDomain.CurrentDomain.BaseDirectory + System.Configuration.ConfigurationManager.AppSettings["ConfigFilePath"].ToUpper();
        
        /// <summary>
        /// Starts with both overall statuses at NotStarted and an empty list; nothing is read from
        /// disk here, so a caller that wants the saved state calls LoadVersionStatusXml.
        /// </summary>
        public NordaVoVersionDetail()
        {
            OverallDownloadStatus = VersionExecutionStatus.NotStarted;
            OverallExecutionStatus = VersionExecutionStatus.NotStarted;
            VersionInfoList = new List<VersionInfo>();
        }

        /// <summary>
        /// Gets or sets list of versions
        /// </summary>
        public List<VersionInfo> VersionInfoList { get; set; }

        /// <summary>
        /// Gets or sets OverallDownloadStatus of Versions, it will contain over downlaod status of all the versions
        /// </summary>
        public VersionExecutionStatus OverallDownloadStatus { get; set; }

        /// <summary>
        /// Gets or sets OverallInstallStatus of Versions, it will contain over install status of all the versions
        /// </summary>
       public VersionExecutionStatus OverallExecutionStatus { get; set; }

       /// <summary>
       /// Creates the NordaVo Versions xml file.
       /// </summary>
       public void CreateVersionStatusXml()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:CreateVersionStatusXml()");
                Monitor.Enter(syncRootLockInstance);
                // The same XDocument object is reused across calls, so a document obtained by
                // LoadVersionStatusXml is rebuilt in place rather than replaced.
                if (xdocNordaVoVersion == null)
                {
                    xdocNordaVoVersion = new XDocument();
                }

                // Clears the previous tree so that repeated calls rebuild the document. Without
                // this, the second NordaVoVersions element would be added next to the old one, and
                // XDocument allows only one root element.
                xdocNordaVoVersion.RemoveNodes();
                // Sets the XML declaration that Save writes at the top of the file: version 1.0,
                // UTF-8 encoding, standalone.
                xdocNordaVoVersion.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                xdocNordaVoVersion.AddAnnotation(new XComment("NordaVo Version Status Xml"));
                // The root carries both overall statuses as enum names, for example Completed,
                // which LoadVersionStatusXml turns back into enum values by exact text comparison.
                XElement xElements = new XElement("NordaVoVersions",
                                                             new XAttribute("OverallInstallationStatus", OverallExecutionStatus.ToString()),
                                                              new XAttribute("OverallDownloadStatus", OverallDownloadStatus.ToString()));

                // Elements are written in list order and LoadVersionStatusXml reads them back in
                // document order, so the order of VersionInfoList survives a save and reload; the
                // query methods return the first match in that order.
                foreach (VersionInfo versionInfo in VersionInfoList)
                {
                    // A version is written only if it exists and has at least one file detail
                    // whose first entry is not null, because DownloadUrl and LocalFilePath come
                    // from that entry. For a list of three where the second has an empty
                    // FileDetailList, the file gets two NordaVoVersion elements and a later load
                    // restores just those two.
                    if (versionInfo != null && versionInfo.FileDetailList != null && versionInfo.FileDetailList.Count > 0 && versionInfo.FileDetailList[0] != null)
                    {
                        xElements.Add
                          (
                          new XElement("NordaVoVersion",
                              new XAttribute("InstallationStatus", versionInfo.ExecutionStatus.ToString()),
                              new XAttribute("DownloadStatus", versionInfo.DownloadStatus.ToString()),
                              new XElement("VersionSequenceNo", versionInfo.VersionSequenceNumber.ToString()),
                              new XElement("VersionNumber", versionInfo.VersionNumber),
                              new XElement("VersionName", "Auto Updates"),
                              new XElement("DownloadUrl", versionInfo.FileDetailList[0].RemoteName),
                              new XElement("LocalFilePath", versionInfo.FileDetailList[0].LocalName),
                              new XElement("FileChecksum", versionInfo.Checksum),
                              new XElement("DownloadRetryCount", versionInfo.DownloadRetryCount.ToString()),
                              new XElement("DownloadError", versionInfo.DownloadErrorInfo),
                              new XElement("InstallationError", versionInfo.ExecutionErrorInfo),
                              new XElement("InstallTimeout", versionInfo.InstallTimeout)
                          )
                         );
                    }
                    else
                    {
                        // The skipped version is only logged; the loop goes on and the file is
                        // still saved with the remaining versions.
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::NordaVoVersionDetail:CreateVersionStatusXml():versionInfo object is Null or versionInfo.FileDetailList is empty so unable to create VersionStatus xml file");
                    }
                }

                // The root is attached after the loop, so an empty VersionInfoList still produces
                // a file holding a NordaVoVersions element with its two overall attributes and no
                // children.
                xdocNordaVoVersion.Add(xElements);

                // When the directory is missing the method only logs and returns normally; the
                // in-memory document is already rebuilt, so later updates work on it but nothing
                // reaches disk.
                if(Directory.Exists(xmlFileDirectory))
                {
                     // Save replaces any existing file at xmlFilePath with the full document.
                     xdocNordaVoVersion.Save(xmlFilePath);
                }
                else
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:CreateVersionStatusXml():Error - Unable to save the xml in the xml path, as directory doesn't exists");
                }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:CreateVersionStatusXml()");
            }
            catch
            {
                // Any failure, including a Save error, is logged and rethrown with its original
                // stack; the finally block then releases the lock.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:CreateVersionStatusXml():Exception occurred while creating version xml file");
                throw;
            }
            finally
            {
                // Releases the lock taken above both when the method completes and when it
                // rethrows.
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Gets the version information by number.
        /// </summary>
        /// <param name="versionNumber">The version number.</param>
        public VersionInfo GetVersionInfoByNumber(string versionNumber)
        {
            // Stays null when no version matches, which UpdateVersionStatusXml treats as nothing
            // to update.
            VersionInfo retInfo = null;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:GetVersionByNumber()");
                Monitor.Enter(syncRootLockInstance);
                // List.Find returns the first entry whose VersionNumber equals the argument by
                // ordinal, case-sensitive comparison; with two entries numbered 2.1 only the
                // earlier one is ever returned. The result is the list's own object, so changes a
                // caller makes to it show up in later queries.
                retInfo = VersionInfoList.Find(ver => ver.VersionNumber == versionNumber);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:GetVersionByNumber()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:GetVersionByNumber():Exception occurred while getting version info by version number");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
            // Returned after the finally block has released the lock.
            return retInfo;
        }

        /// <summary>
        /// Updates the version status xml.
        /// </summary>
        /// <param name="updateDownloadStatusOnly">if set to <c>true</c> the download status is updated as well.</param>
        public void UpdateVersionStatusXml(string versionNumber, bool updateDownloadStatusOnly = false)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:UpdateVersionStatusXml()");
                // The lookup takes and releases the lock on its own before this method takes it.
                // The values written below are read from the returned list entry, so a caller sets
                // ExecutionStatus, DownloadStatus and the error fields on that entry before
                // calling.
                var versionInfo = GetVersionInfoByNumber(versionNumber);
                Monitor.Enter(syncRootLockInstance);
                // An unknown version number leaves both the document and the file untouched.
                if (versionInfo != null)
                {                
                    // The element search compares against the raw text of VersionNumber, while the
                    // list lookup compares against the in-memory value. Load trims that value, so
                    // both match only when the file holds no extra spaces. Every NordaVoVersion
                    // element needs a VersionNumber child, or this throws.
                    var versionElement = xdocNordaVoVersion.Descendants("NordaVoVersion").Where(item => item.Element("VersionNumber").Value == versionNumber).FirstOrDefault();
                    // If the list knows the version but the document has no matching element,
                    // nothing is edited, yet the document is still saved below.
                    if (versionElement != null)
                    {
                        //update the download and execution status in xml for current version element
                        versionElement.Attribute("InstallationStatus").Value = versionInfo.ExecutionStatus.ToString();
                        // InstallationError is overwritten only on failure; for any other status
                        // the previous error text stays. A version with ExecutionStatus Failed and
                        // ExecutionErrorInfo VersionInstallError gets InstallationStatus Failed
                        // and InstallationError VersionInstallError, while its download fields
                        // stay as they were unless the flag below is set.
                        if (versionInfo.ExecutionStatus == VersionExecutionStatus.Failed)
                        {
                            versionElement.Element("InstallationError").Value = versionInfo.ExecutionErrorInfo.ToString();
                        }
                        // Only with this flag set are the download status, download error, retry
                        // count and local file path touched; the installation status is written in
                        // both cases.
                        if (updateDownloadStatusOnly)
                        {
                            versionElement.Attribute("DownloadStatus").Value = versionInfo.DownloadStatus.ToString();
                            // As with the installation error, the download error and retry count
                            // are refreshed only on a failed download; a Completed download keeps
                            // the old values in the document.
                            if (versionInfo.DownloadStatus == VersionExecutionStatus.Failed)
                            {
                                versionElement.Element("DownloadError").Value = versionInfo.DownloadErrorInfo.ToString();
                                versionElement.Element("DownloadRetryCount").Value = versionInfo.DownloadRetryCount.ToString();
                            }
                            //file local path will updated only at download time, not at the execution time, hence restricting this update only to donwload status
                            if (versionInfo.FileDetailList != null && versionInfo.FileDetailList.Count > 0)
                            {
                                if (versionInfo.FileDetailList[0] != null)
                                {
                                    // An empty LocalName keeps the path already in the document
                                    // instead of blanking it.
                                    if (!string.IsNullOrEmpty(versionInfo.FileDetailList[0].LocalName))
                                    {
                                        versionElement.Element("LocalFilePath").Value = versionInfo.FileDetailList[0].LocalName;
                                    }
                                }
                                else
                                {
                                    // Missing file details are only logged; the status changes
                                    // made above are still saved.
                                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:UpdateVersionStatusXml():VersinoInfo.FileDetailList[0] is null, unable to update the file local path");
                                }
                            }
                            else
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:UpdateVersionStatusXml():VersinoInfo.FileDetailList is empty, unable to update the file local path");
                            }
                        }
                    }

                    // The whole document is written back even when only one attribute changed; if
                    // the directory is gone, the in-memory edit remains and only a log entry
                    // records that the file was not written.
                    if (Directory.Exists(xmlFileDirectory))
                    {
                        xdocNordaVoVersion.Save(xmlFilePath);
                    }
                    else
                    {
                        NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:CreateVersionStatusXml():Error - Unable to save the xml in the xml path, as directory doesn't exists");
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:UpdateVersionStatusXml()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:UpdateVersionStatusXml():Exception occurred while updating version status xml");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Updates the overall download status and XML.
        /// </summary>
        public void UpdateOverallDownloadStatusAndXML()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:UpdateOverallStatusAndXML()");
                Monitor.Enter(syncRootLockInstance);
                // With a null or empty list nothing changes, so the overall download status keeps
                // its previous value.
                if (VersionInfoList != null && VersionInfoList.Count > 0)
                {
                    // Starts true and is cleared by the first version whose download is not yet
                    // finished or by a null entry.
                    bool updateOverallDwnldStatus = true;
                    foreach (VersionInfo versInfo in VersionInfoList)
                    {
                        if (versInfo != null)
                        {
                            // Both Completed and Failed count as finished here, so a run where one
                            // download failed still ends with OverallDownloadStatus Completed. For
                            // statuses Completed and Failed the overall becomes Completed; for
                            // Completed and InProgress the loop stops at the second and nothing
                            // changes.
                            if (versInfo.DownloadStatus == VersionExecutionStatus.Completed || versInfo.DownloadStatus == VersionExecutionStatus.Failed)
                            {
                                continue;
                            }
                            else
                            {
                                updateOverallDwnldStatus = false;
                                break;
                            }
                        }
                        else
                        {
                            // A null entry blocks the overall update but, unlike a pending
                            // download, does not stop the loop, so the remaining entries are still
                            // checked and later null entries logged.
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:UpdateOverallExecutionStatusAndXML():Null value :versInfo, unable to update overall download status");
                            updateOverallDwnldStatus = false;
                        }
                    }

                    // This method only ever moves the overall status to Completed; it never sets
                    // it back, and it writes nothing when the condition fails.
                    if (updateOverallDwnldStatus)
                    {
                        OverallDownloadStatus = VersionExecutionStatus.Completed;
                        // The property is set to Completed before this lookup, so it holds
                        // Completed even when no NordaVoVersions element is found and nothing is
                        // saved.
                        var versionElement = xdocNordaVoVersion.Descendants("NordaVoVersions").Select(item => item).FirstOrDefault();
                        if (versionElement != null)
                        {
                            // Only the root attribute is edited; per-version elements are left as
                            // UpdateVersionStatusXml last wrote them.
                            versionElement.Attribute("OverallDownloadStatus").Value = OverallDownloadStatus.ToString();

                            if (Directory.Exists(xmlFileDirectory))
                            {
                                xdocNordaVoVersion.Save(xmlFilePath);
                            }
                            else
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:CreateVersionStatusXml():Error - Unable to save the xml in the xml path, as directory doesn't exists");
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:UpdateOverallStatusAndXML()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:UpdateOverallStatusAndXML():Exception occurred while updating overall version status");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }
        
        public void UpdateOverallExecutionStatusAndXML()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:UpdateOverallExecutionStatusAndXML()");
                Monitor.Enter(syncRootLockInstance);
                if (VersionInfoList != null && VersionInfoList.Count > 0)
                {
                    bool updateOverallInstallStatus = true;
                    foreach (VersionInfo versInfo in VersionInfoList)
                    {
                        if (versInfo != null)
                        {
                            // Only Completed counts here, unlike the download check: a Failed,
                            // NotStarted or InProgress installation keeps the overall installation
                            // status from becoming Completed. For statuses Completed and Failed
                            // the loop stops at the second and nothing is written.
                            if (versInfo.ExecutionStatus == VersionExecutionStatus.Completed)
                            {
                                continue;
                            }
                            else
                            {
                                updateOverallInstallStatus = false;
                                break;
                            }
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:UpdateOverallExecutionStatusAndXML():Null value :versInfo");
                            // As in the download variant, a null entry clears the flag without
                            // ending the loop.
                            updateOverallInstallStatus = false;
                        }
                    }

                    // When every entry is Completed, the property and the root attribute
                    // OverallInstallationStatus both become Completed and the file is saved;
                    // otherwise nothing changes.
                    if (updateOverallInstallStatus)
                    {
                        OverallExecutionStatus = VersionExecutionStatus.Completed;
                        var versionElement = xdocNordaVoVersion.Descendants("NordaVoVersions").Select(item => item).FirstOrDefault();
                        if (versionElement != null)
                        {
                            versionElement.Attribute("OverallInstallationStatus").Value = OverallExecutionStatus.ToString();

                            if (Directory.Exists(xmlFileDirectory))
                            {
                                xdocNordaVoVersion.Save(xmlFilePath);
                            }
                            else
                            {
                                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:CreateVersionStatusXml():Error - Unable to save the xml in the xml path, as directory doesn't exists");
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:UpdateOverallExecutionStatusAndXML()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:UpdateOverallExecutionStatusAndXML():Exception occurred while updating overall version status");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }


        /// <summary>
        /// Determines whether [is execution in progress].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is execution in progress]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsExecutionInProgress()
        {
            bool isExecuting = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:IsExecutionInProgress()");
                Monitor.Enter(syncRootLockInstance);
                // A null or empty list reports false.
                if (VersionInfoList != null && VersionInfoList.Count > 0)
                {
                    foreach (VersionInfo versInfo in VersionInfoList)
                    {
                        if (versInfo != null)
                        {
                            // Stops at the first version whose installation is InProgress; null
                            // entries are logged and skipped, so they neither block nor cause a
                            // true result.
                            if (versInfo.ExecutionStatus == VersionExecutionStatus.InProgress)
                            {
                                isExecuting = true;
                                break;
                            }
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:IsExecutionInProgress():Null value :versInfo");
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:IsExecutionInProgress()");
                // Returning inside the try still runs the finally block, so the lock is released
                // before the caller gets the result.
                return isExecuting;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:IsExecutionInProgress():Exception occurred while checking for in progress execution status");
                throw;
            }
            finally
            {
               Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Loads the version status XML.
        /// </summary>
        public void LoadVersionStatusXml()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail::ReadXMLandWriteInVersionDetail()");
                Monitor.Enter(syncRootLockInstance);
                // If the file does not exist, the list, the overall statuses and the document all
                // keep whatever they held before, so a fresh instance stays empty with NotStarted
                // statuses.
                if (File.Exists(xmlFilePath))
                {                    
                    // Replaces the instance's document with the file's contents, discarding any
                    // tree built earlier by CreateVersionStatusXml; later updates edit this loaded
                    // tree. If the file is not well-formed XML, Load throws before the assignment,
                    // so the previous document and list are kept.
                    xdocNordaVoVersion = XDocument.Load(xmlFilePath);
                                        
                    // This needs a NordaVoVersions element that carries both overall attributes. If
                    // the element is missing, indexing the empty list throws, and if an attribute
                    // is missing, .Value throws. Both end in the logged rethrow, and the list is
                    // not cleared in either case.
                    var overallDownloadStatus = xdocNordaVoVersion.Descendants("NordaVoVersions").Select(downLoadStatus => downLoadStatus.Attribute("OverallDownloadStatus").Value).ToList();
                    // Takes the value from the first NordaVoVersions element. The text must match
                    // an enum name exactly; anything else, such as completed in lower case,
                    // becomes NotStarted.
                    OverallDownloadStatus = ConvertVersionStatusStringToEnum(overallDownloadStatus[0].ToString());

                    var overallInstallStatus = xdocNordaVoVersion.Descendants("NordaVoVersions").Select(InstallLoadStatus => InstallLoadStatus.Attribute("OverallInstallationStatus").Value).ToList();
                    OverallExecutionStatus = ConvertVersionStatusStringToEnum(overallInstallStatus[0].ToString());

                    // Recreates the list if a caller set the property to null, so the rebuild
                    // below always has a list to fill.
                    if (VersionInfoList == null)
                    {
                        VersionInfoList = new List<VersionInfo>();
                    }
                    if (VersionInfoList != null)
                    {
                        // Existing entries are dropped, so objects a caller obtained earlier from
                        // GetVersionInfoByNumber are no longer in the list after the load.
                        VersionInfoList.Clear();

                        // Every NordaVoVersion element must have all these children and both
                        // attributes. One missing child makes .Value throw, and the whole load
                        // fails after the list has already been cleared.
                        var elements = xdocNordaVoVersion.Descendants("NordaVoVersion").Select(versionToInstall => new
                        {
                            InstallationStatus = versionToInstall.Attribute("InstallationStatus").Value,
                            DownloadStatus = versionToInstall.Attribute("DownloadStatus").Value,
                            VersionSequenceNo = versionToInstall.Element("VersionSequenceNo").Value,
                            VersionNumber = versionToInstall.Element("VersionNumber").Value,
                            VersionName = versionToInstall.Element("VersionName").Value,
                            LocalPath = versionToInstall.Element("LocalFilePath").Value,
                            Checksum = versionToInstall.Element("FileChecksum").Value,
                            RemotePath = versionToInstall.Element("DownloadUrl").Value,
                            DownloadError = versionToInstall.Element("DownloadError").Value,
                            ExecutionError = versionToInstall.Element("InstallationError").Value,
                            DownloadRetryCount = versionToInstall.Element("DownloadRetryCount").Value,
                            InstallTimeout = versionToInstall.Element("InstallTimeout").Value
                        }).ToList();

                        // A file with only the root element leaves the list empty while the
                        // overall statuses are still taken from the root.
                        if (elements.Count() > 0)
                        {
                            for (int counter = 0; counter < elements.Count(); counter++)
                            {
                                var versionObj = elements[counter];
                                if (versionObj != null)
                                {
                                    int tempSequenceNumber = 0;
                                    VersionInfo tempVersion = new VersionInfo();
                                    // Name and number are trimmed, so a VersionNumber of " 2.1 "
                                    // in the file is stored as 2.1.
                                    tempVersion.VersionName = versionObj.VersionName.Trim();
                                    tempVersion.VersionNumber = versionObj.VersionNumber.Trim();
                                    // int.TryParse sets the out value to 0 when parsing fails, so
                                    // a sequence number text of abc or an empty element loads as
                                    // 0, while 7 loads as 7.
                                    int.TryParse(versionObj.VersionSequenceNo, out tempSequenceNumber);
                                    tempVersion.VersionSequenceNumber = tempSequenceNumber;
                                    // An empty error element leaves the error property at its
                                    // initial value; text that names no listed
                                    // NotificationErrorType member maps to that enum's default.
                                    if (!string.IsNullOrEmpty(versionObj.DownloadError))
                                    {
                                        tempVersion.DownloadErrorInfo = ConvertVersionErrorStringToEnum(versionObj.DownloadError.Trim());
                                    }
                                    if (!string.IsNullOrEmpty(versionObj.ExecutionError))
                                    {
                                        tempVersion.ExecutionErrorInfo = ConvertVersionErrorStringToEnum(versionObj.ExecutionError.Trim());
                                    }
                                    // The same variable is reused for the retry count; a text of 3
                                    // loads as 3 and unparsable text as 0.
                                    tempSequenceNumber = 0;
                                    int.TryParse(versionObj.DownloadRetryCount, out tempSequenceNumber);
                                    tempVersion.DownloadRetryCount = tempSequenceNumber;
                                    // Status texts are not trimmed before conversion, so
                                    // surrounding whitespace turns them into NotStarted.
                                    tempVersion.DownloadStatus = ConvertVersionStatusStringToEnum(versionObj.DownloadStatus);
                                    tempVersion.ExecutionStatus = ConvertVersionStatusStringToEnum(versionObj.InstallationStatus);
                                    // The checksum and both paths are taken verbatim, without
                                    // trimming.
                                    tempVersion.Checksum = versionObj.Checksum;
                                    // An empty InstallTimeout element leaves the property
                                    // untouched rather than setting it to an empty string.
                                    if (!string.IsNullOrEmpty(versionObj.InstallTimeout))
                                    {
                                        tempVersion.InstallTimeout = versionObj.InstallTimeout.Trim();
                                    }

                                    // Each loaded version gets exactly one FileDetail built from
                                    // the stored download URL and local path, matching the single
                                    // entry CreateVersionStatusXml writes.
                                    tempVersion.FileDetailList = new List<FileDetail>(){ new FileDetail()
                                                                                            { 
                                                                                                RemoteName=versionObj.RemotePath, 
                                                                                                LocalName = versionObj.LocalPath
                                                                                            }    
                                                                                        };
                                    //Adding NordaVo Version object to list
                                    VersionInfoList.Add(tempVersion);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A missing file is logged as an ordinary event, not an error, and the method
                    // returns without throwing.
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "NordaVoVersionDetail::LoadVersionStatusXml()::File does not exist");
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail::LoadVersionStatusXml()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:LoadVersionStatusXml():Exception occurred while loading version status xml");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Determines whether [is download in progress].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is download in progress]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDownloadInProgress()
        {
            bool isDownLoading = false;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:IsDownloadInProgress()");
                Monitor.Enter(syncRootLockInstance);
                if (VersionInfoList != null && VersionInfoList.Count > 0)
                {
                    foreach (VersionInfo versInfo in VersionInfoList)
                    {
                        if (versInfo != null)
                        {
                            // Same scan as IsExecutionInProgress but on DownloadStatus: true at
                            // the first version downloading, false for a null or empty list or
                            // when none is InProgress.
                            if (versInfo.DownloadStatus == VersionExecutionStatus.InProgress)
                            {
                                isDownLoading = true;
                                break;
                            }
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:IsDownloadInProgress():Null value :versInfo");
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:IsDownloadInProgress()");
                return isDownLoading;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:IsDownloadInProgress():Exception occurred while checking for in progress download status");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Gets the execution pending or in progress version.
        /// </summary>
        /// <returns></returns>
        public VersionInfo GetExecutionPendingOrInProgressVersion()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:GetExecutionPendingOrInProgressVersion()");
                Monitor.Enter(syncRootLockInstance);
                if (VersionInfoList != null && VersionInfoList.Count > 0)
                {
                    foreach (VersionInfo versInfo in VersionInfoList)
                    {
                        if (versInfo != null)
                        {
                            // Picks the first version, in list order, whose download is Completed
                            // and whose installation is anything but Completed, so NotStarted,
                            // InProgress and Failed installations all qualify. With A downloaded
                            // and installed and B downloaded but failed to install, B is returned;
                            // GetDownloadExecutionVersionStatus returns null for the same list.
                            if (versInfo.DownloadStatus == VersionExecutionStatus.Completed && versInfo.ExecutionStatus != VersionExecutionStatus.Completed)
                            {
                                return versInfo;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:GetExecutionPendingOrInProgressVersion():Null value :versInfo");
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:GetExecutionPendingOrInProgressVersion()");
                // Reached when no version qualifies, including a null or empty list and a list
                // whose entries are all null.
                return null;

            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:GetExecutionPendingOrInProgressVersion():Exception occurred while getting version which is execution in-progress or pending status");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Clears the version information list.
        /// </summary>
        /// <param name="deleteFile">if set to <c>true</c> [delete file].</param>
        public void ClearVersionInfoList(bool deleteFile=false)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:ClearVersionInfoList()");
                Monitor.Enter(syncRootLockInstance);
                // Only the list is emptied; the overall statuses and the in-memory document stay
                // as they were, so UpdateVersionStatusXml now finds no version by number while the
                // document still holds the old elements.
                VersionInfoList.Clear();
                // The file is removed only when asked and present; a later LoadVersionStatusXml
                // then finds no file and leaves the state unchanged.
                if (deleteFile && File.Exists(xmlFilePath))
                {
                    File.Delete(xmlFilePath);
                }
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:ClearVersionInfoList():Exception occurred while clearing version xml");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Gets the download execution version status.
        /// check the version status details and identify the which version file is Downloading or Downloaded by not yet installed
        /// </summary>
        /// <returns> If the downloading or downloaded version not yet installed version is there it will return the version 
        /// else null will be returned</returns>
        public VersionInfo GetDownloadExecutionVersionStatus()
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail:GetDownloadExecutionVersionStatus()");
                Monitor.Enter(syncRootLockInstance);
                if (VersionInfoList != null && VersionInfoList.Count > 0)
                {
                    // Walks the list in order and returns at the first decisive entry. For v1
                    // downloaded and installed, v2 with both statuses NotStarted, and v3
                    // downloading with installation NotStarted, v1 is skipped, v2 decides nothing
                    // and v3 is returned; for v1 downloaded and installed and v2 with a failed
                    // download and NotStarted installation, the result is null.
                    foreach (VersionInfo versInfo in VersionInfoList)
                    {
                        if (versInfo != null)
                        {
                            //return file for execution
                            if (versInfo.DownloadStatus == VersionExecutionStatus.Completed)
                            {
                                if (versInfo.ExecutionStatus == VersionExecutionStatus.Completed)//installed hence continue so that next in-progress/downloadcompleted can be processed
                                {
                                    continue;
                                }
                                else if (versInfo.ExecutionStatus == VersionExecutionStatus.Failed) //install failed, hence stop processing further versions
                                {
                                    return null;
                                }
                                // A downloaded version whose installation is NotStarted or
                                // InProgress is returned as the one to install.
                                return versInfo;
                            }
                            else if (versInfo.ExecutionStatus == VersionExecutionStatus.NotStarted)//failed status is not considered as failed notification will be sent and user gets option to retry. Hence treating it as not started
                            {
                                //return file for download
                                if (versInfo.DownloadStatus == VersionExecutionStatus.Failed)//if the download of a version failed then stop further download of other versions(in case of more than one version)
                                //and do not return this version, then return null, this will handled by the caller.
                                {
                                    return null;
                                }
                                else if (versInfo.DownloadStatus == VersionExecutionStatus.InProgress)
                                {
                                    return versInfo;//return the version whose download is in progress.
                                }
                            }
                        }
                        else
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVoVersionDetail:GetDownloadExecutionVersionStatus():Null value :versInfo");
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail:GetDownloadExecutionVersionStatus()");
                // Reached when the walk ends without a decision: entries with download and
                // installation both NotStarted, and entries not yet downloaded whose installation
                // is already past NotStarted, are passed over, so a list made only of these also
                // yields null.
                return null;

            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:GetDownloadExecutionVersionStatus():Exception occurred while getting version which is download/execution in-progress or pending status");
                throw;
            }
            finally
            {
                Monitor.Exit(syncRootLockInstance);
            }
        }

        /// <summary>
        /// Converts the version status string to enum.
        /// </summary>
        /// <param name="valuestring">The value string.</param>
        /// <returns></returns>
        private VersionExecutionStatus ConvertVersionStatusStringToEnum(string valuestring)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail::ConvertVersionStatusStringToEnum(string valuestring)");
                // NotStarted is the fallback: the input is compared case-sensitively against each
                // enum name, and null, an empty string or any other text maps to NotStarted.
                // Completed maps to Completed, while completed, or Completed with a trailing
                // space, maps to NotStarted.
                VersionExecutionStatus tempValue = VersionExecutionStatus.NotStarted;
                if (valuestring == VersionExecutionStatus.Completed.ToString())
                {
                    tempValue = VersionExecutionStatus.Completed;
                }
                else if (valuestring == VersionExecutionStatus.Failed.ToString())
                {
                    tempValue = VersionExecutionStatus.Failed;
                }
                else if (valuestring == VersionExecutionStatus.NotStarted.ToString())
                {
                    tempValue = VersionExecutionStatus.NotStarted;
                }
                else if (valuestring == VersionExecutionStatus.InProgress.ToString())
                {
                    tempValue = VersionExecutionStatus.InProgress;
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail::ConvertVersionStatusStringToEnum(string valuestring)");
                return tempValue;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:ConvertVersionStatusStringToEnum():Exception occurred while updating converting version status string to enum");
                throw;
            }
        }

        /// <summary>
        /// Converts the version error string to enum.
        /// </summary>
        /// <param name="valuestring">The value string.</param>
        /// <returns></returns>
        private NotificationErrorType ConvertVersionErrorStringToEnum(string valuestring)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "Begin::NordaVoVersionDetail::ConvertVersionErrorStringToEnum(string valuestring)");
                // The enum's zero value, returned for null or for any text that matches none of
                // the fourteen names compared below.
                NotificationErrorType tempValue = default(NotificationErrorType);
                // Each branch compares against the member name that ToString gives, the same form
                // UpdateVersionStatusXml writes into the error elements, so errors saved that way
                // read back unchanged when they are among the listed members.
                if (valuestring == NotificationErrorType.GenericError.ToString())
                {
                    tempValue = NotificationErrorType.GenericError;
                }
                else if (valuestring == NotificationErrorType.VersionDowloadError.ToString())
                {
                    tempValue = NotificationErrorType.VersionDowloadError;
                }
                else if (valuestring == NotificationErrorType.VersionDownloadCancelByUser.ToString())
                {
                    tempValue = NotificationErrorType.VersionDownloadCancelByUser;
                }
                else if (valuestring == NotificationErrorType.VersionNotRegisteredWithAutoUpdate.ToString())
                {
                    tempValue = NotificationErrorType.VersionNotRegisteredWithAutoUpdate;
                }
                else if (valuestring == NotificationErrorType.VersionDownloadNetworkError.ToString())
                {
                    tempValue = NotificationErrorType.VersionDownloadNetworkError;
                }
                else if (valuestring == NotificationErrorType.VersionInstallTimeoutError.ToString())
                {
                    tempValue = NotificationErrorType.VersionInstallTimeoutError;
                }
                else if (valuestring == NotificationErrorType.RollBackSupportEnabled.ToString())
                {
                    tempValue = NotificationErrorType.RollBackSupportEnabled;
                }
                else if (valuestring == NotificationErrorType.VersionInstallError.ToString())
                {
                    tempValue = NotificationErrorType.VersionInstallError;
                }
                else if (valuestring == NotificationErrorType.VersionInstallSuccess.ToString())
                {
                    tempValue = NotificationErrorType.VersionInstallSuccess;
                }
                else if (valuestring == NotificationErrorType.VersionDownloadHashMismatchError.ToString())
                {
                    tempValue = NotificationErrorType.VersionDownloadHashMismatchError;
                }
                else if (valuestring == NotificationErrorType.VersionDownloadMaxRetryReachedError.ToString())
                {
                    tempValue = NotificationErrorType.VersionDownloadMaxRetryReachedError;
                }
                else if (valuestring == NotificationErrorType.VersionInstallCancelByUser.ToString())
                {
                    tempValue = NotificationErrorType.VersionInstallCancelByUser;
                }
                else if (valuestring == NotificationErrorType.VersionInstallNetworkError.ToString())
                {
                    tempValue = NotificationErrorType.VersionInstallNetworkError;
                }
                else if (valuestring == NotificationErrorType.RollBackStarted.ToString())
                {
                    tempValue = NotificationErrorType.RollBackStarted;
                }
              
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Default, "End::NordaVoVersionDetail::ConvertVersionErrorStringToEnum(string valuestring)");
                return tempValue;
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVoVersionDetail:ConvertVersionErrorStringToEnum():Exception occurred while updating converting version error string to enum");
                throw;
            }
        }
    }
}
