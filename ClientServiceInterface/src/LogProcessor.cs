/*
 * Packs a text log file into a single-line XML string for a registered client. A Root element
 * carries the registration key and the file path as attributes, and each line of the file becomes
 * an L child with non-ASCII characters removed. An empty string is returned when the client is not
 * registered, when the file is missing, or when any exception occurs, and each of these cases is
 * logged instead of thrown.
 */
using System;
using System.IO;

namespace IXVEVO.NordaVo.ManagementConsole.ClientServiceInterface
{
    using System.Xml.Linq;
    using Client.Common;

    //Create a software xml with file contents and the registration key
    public sealed class LogProcessor
    {
        public string GetNordavoInstallationLog(string filenamewithFullPath)
        {
            string xmlLogDetails = string.Empty;
            string registrationKey = string.Empty;
            try
            {
                ExceptionAndLogging.NordaVoExceptionAndLogger.Log(ExceptionAndLogging.NordavoLogCategory.Information, "Begin::LogProcessor:GetNordavoInstallationLog");
                // The comparison is case-sensitive, so only an upper-case "Y" counts as
                // registered.
                if (RegistryClass.RegClassInstance.GetRegistryFieldValue("Registered").Trim() == ("Y"))
                {
                    registrationKey = Client.ConfigManager.ConfigurationManager.ConfigurationManagerInstance.RegistrationKey;
                    if (File.Exists(filenamewithFullPath))
                    {
                        // The whole file is read into memory at once, with one array entry per
                        // line and the line endings removed.
                        string[] linesTokens = File.ReadAllLines(filenamewithFullPath);
                        XDocument x = new XDocument();
                        XElement xe = new XElement("Root", new XAttribute("RegistrationKey", registrationKey), new XAttribute("FileNamewithFullPath", filenamewithFullPath));
                        x.Add(xe);
                        XElement ssid = null;
                        string lineToken = string.Empty;
                        for (int i = 0; i < linesTokens.Length; i++)
                        {
                            // Every character outside U+0000 to U+007F is removed, so "Café ok"
                            // becomes "Caf ok"; every line, even an empty one, still yields an L
                            // element.
                            lineToken = System.Text.RegularExpressions.Regex.Replace(linesTokens[i], @"[^\u0000-\u007F]", string.Empty);
                            ssid = new XElement("L", lineToken);
                            xe.Add(ssid);
                            ssid = null;
                        }
                        if (x != null)
                        {
                            // Formatting line breaks are removed so the XML comes back as one
                            // line, while the indentation spaces remain.
                            xmlLogDetails = x.ToString().Replace("\r\n", string.Empty);
                        }
                        else
                        {
                            ExceptionAndLogging.NordaVoExceptionAndLogger.Log(ExceptionAndLogging.NordavoLogCategory.Information, "Error::LogProcessor:GetNordavoInstallationLog:XML not found");
                        }
                    }
                    else
                    {
                        ExceptionAndLogging.NordaVoExceptionAndLogger.Log(ExceptionAndLogging.NordavoLogCategory.Information, "Error::LogProcessor:GetNordavoInstallationLog:file or path not found");
                    }
                }
                else
                {
                    ExceptionAndLogging.NordaVoExceptionAndLogger.Log(ExceptionAndLogging.NordavoLogCategory.Information, "Error::LogProcessor:GetNordavoInstallationLog:Instance is not registered.");
                }
                ExceptionAndLogging.NordaVoExceptionAndLogger.Log(ExceptionAndLogging.NordavoLogCategory.Information, "End::LogProcessor:GetNordavoInstallationLog");
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable file, is logged and swallowed, and the result
                // is the empty string set at the start.
                ExceptionAndLogging.NordaVoExceptionAndLogger.Log(ExceptionAndLogging.NordavoLogCategory.Error, "Error::LogProcessor:GetNordavoInstallationLog:Exception occurred while Reading log file:" + ex.Message);
            }
            return xmlLogDetails;
        }
    }
}
