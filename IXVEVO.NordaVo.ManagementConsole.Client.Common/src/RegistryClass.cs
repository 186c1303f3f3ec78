/*
 * Reads, writes, creates and deletes registry values and keys under a configured path in the
 * HKEY_LOCAL_MACHINE hive. One instance is created on first access. Its constructor reads three
 * app settings once, upper-cases them, and picks the 64-bit or 32-bit registry view from the OS
 * bitness. Every operation opens the base key in that view, then opens a subkey made by joining
 * the configured path with either the main key name, the public key name or a name the caller
 * passes. Each method logs its failures and rethrows them, so callers see both registry exceptions
 * and the "not found" exceptions raised here.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Management;
using Microsoft.Win32;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Security;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Registry class to access all information in Registry of a client.
    /// </summary>
    public class RegistryClass
    {
        /// <summary>
        /// Constant for registry Local Machine
        /// </summary>
        private const string HKEYLOCALMACHINE = "HKEY_LOCAL_MACHINE";

        /// <summary>
        /// Object for lock
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Contains NordaVo Registered VAlues
        /// </summary>
        public enum NordaVoRegistryKeyValueName
        {
            Registered,
            TimeRemaining,
            TrialPeriod
        }

        /// <summary>
        /// Object of Registry class
        /// </summary>
        private static RegistryClass regClass = null;

        /// <summary>
        /// Readonly variables of vendor key path and view type of registry
        /// </summary>        
        private readonly string mellaDorRegistryKeyPath;
        /// <summary>
        /// Set once in the constructor and passed to every RegistryKey.OpenBaseKey call, so all
        /// methods read the same registry view.
        /// </summary>
        private RegistryView registryView;

        /// <summary>
        /// Variables of registry keys
        /// </summary>        
        private string regKeyName = string.Empty;
        /// <summary>
        /// Name of the public key, which sits beside regKeyName under regKeyPath rather than inside
        /// it.
        /// </summary>
        private string regPublicKeyName = string.Empty;
        /// <summary>
        /// Parent path of both the main and the public key; it starts empty and the constructor
        /// sets it to the configured vendor path.
        /// </summary>
        private string regKeyPath = string.Empty;

        /// <summary>
        /// Initializes a new instance of the RegistryClass class.
        /// </summary>
        private RegistryClass()
        {
            // Each setting is upper-cased before use. If a setting is missing, the indexer returns
            // null and ToUpper throws, so the constructor fails and regClass stays null; the next
            // RegClassInstance access then tries again.
            mellaDorRegistryKeyPath = ConfigurationManager.AppSettings["HPREGISTRYKEYPATH"].ToUpper();
            regKeyName = ConfigurationManager.AppSettings["MGTSKEYNAME"].ToUpper();
            regPublicKeyName = ConfigurationManager.AppSettings["MGTSPUBLICKEYNAME"].ToUpper();

            // The view is chosen explicitly so that a 32-bit process on a 64-bit OS opens the same
            // 64-bit keys as a 64-bit process, instead of the redirected 32-bit view.
            if (Environment.Is64BitOperatingSystem)
            {
                registryView = RegistryView.Registry64;
            }
            else
            {
                registryView = RegistryView.Registry32;
            }
            // Every operation joins this path to a key name with a single backslash: either
            // regKeyName, regPublicKeyName or a name from the caller.
            regKeyPath = mellaDorRegistryKeyPath;
        }

        /// <summary>
        /// Create and return the singleton object of the module
        /// </summary>
        /// <remarks>It is a singleton class</remarks>
        public static RegistryClass RegClassInstance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check, made
                // inside the lock, stops a thread that waited on syncRoot from building a second
                // instance after another thread already built one.
                if (regClass == null)
                {
                    lock (syncRoot)
                    {
                        if (regClass == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Information, "Creating RegistryClass Instance");
                            regClass = new RegistryClass();
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Information, "Created RegistryClass Instance");
                        }
                    }
                }
                return regClass;
            }
        }

        /// <summary>
        /// Gets the registry key path.
        /// </summary>
        public string RegistryKeyPath
        {
            get
            {
                return regKeyPath + "\\\\" + regKeyName;
            }
        }
        /// <summary>
        /// Get method to get registry hive local machine
        /// </summary>
        public string RegistryHiveLocalMachineName
        {
            get
            {
                // Only the hive name is returned; the methods below open RegistryHive.LocalMachine
                // directly and do not read this string.
                return HKEYLOCALMACHINE;
            }
        }

        /// <summary>
        /// Gets the registry field value.
        /// </summary>
        /// <param name="rskeyvalue">The rskeyvalue.</param>
        /// <returns>To get the registry field value.</returns>
        public string GetRegistryFieldValue(string rskeyvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::GetRegistryFieldValue()");
                // A null name becomes the empty string, which the registry treats as the key's
                // default (unnamed) value.
                rskeyvalue = string.IsNullOrEmpty(rskeyvalue) ? string.Empty : rskeyvalue;
                string registryFieldValue = string.Empty;
                // Passing null as the key makes the private overload read from
                // regKeyPath\regKeyName. A missing key or value comes back as an exception, never
                // as an empty result.
                registryFieldValue = this.GetRegistryFieldValue(null, rskeyvalue);
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::GetRegistryFieldValue()");
                return registryFieldValue;
            }
            catch (Exception)
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:GetRegistryFieldValue():Exception occurred while getting registry field value");
                // A bare throw rethrows the original exception with its stack trace once the
                // failure has been logged.
                throw;
            }
        }

        /// <summary>
        /// Gets the registry public field value.
        /// </summary>
        /// <param name="rskeyvalue">The rskeyvalue.</param>
        /// <returns>To get the registry public field value.</returns>
        public string GetRegistryPublicFieldValue(string rskeyvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::GetRegistryPublicFieldValue()");
                rskeyvalue = string.IsNullOrEmpty(rskeyvalue) ? string.Empty : rskeyvalue;
                string registryFieldValue = string.Empty;
                // Works like GetRegistryFieldValue, except that the null key makes the private
                // overload read from the public key, regKeyPath\regPublicKeyName.
                registryFieldValue = this.GetRegistryPublicFieldValue(null, rskeyvalue);
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::GetRegistryPublicFieldValue()");
                return registryFieldValue;
            }
            catch (Exception)
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:GetRegistryPublicFieldValue():Exception occurred while getting registry field value");
                throw;
            }
        }

        /// <summary>
        /// Edits the public field value.
        /// </summary>
        /// <param name="rskeyField">The rskey field.</param>
        /// <param name="rskeyFieldvalue">The rskey field value.</param>
        public void EditPublicFieldValue(string rskeyField, string rskeyFieldvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::EditPublicFieldValue()");
                rskeyField = string.IsNullOrEmpty(rskeyField) ? string.Empty : rskeyField;
                // The value is turned into a non-null string because RegistryKey.SetValue rejects
                // null. An empty field name writes the key's default value.
                rskeyFieldvalue = string.IsNullOrEmpty(rskeyFieldvalue) ? string.Empty : rskeyFieldvalue;
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    // The key is opened writable because SetValue needs write access. This method
                    // writes to the public key, while EditFieldValue writes to the main key.
                    using (RegistryKey rkey = baseKey.OpenSubKey(regKeyPath + "\\" + regPublicKeyName, true))
                    {
                        // OpenSubKey returns null instead of throwing when the key is absent. That
                        // case is turned into an exception here, and the key is not created.
                        if (rkey == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:EditPublicFieldValue():Registry entry for " + regKeyPath + "\\" + regPublicKeyName + " not found!");
                            throw new Exception("Registry entry for " + regKeyPath + "\\" + regPublicKeyName + "  not found!");
                        }
                        // The value is always stored as REG_SZ and replaces any existing value of
                        // that name, whatever its earlier kind.
                        rkey.SetValue(rskeyField, rskeyFieldvalue, RegistryValueKind.String);
                    }
                }
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::EditPublicFieldValue()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:EditPublicFieldValue():Exception occurred while editing the registry field");
                throw;
            }
        }

        /// <summary>
        /// Edits the field value.
        /// </summary>
        /// <param name="rskeyField">The rskey field.</param>
        /// <param name="rskeyFieldvalue">The rskey field value.</param>
        public void EditFieldValue(string rskeyField, string rskeyFieldvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::EditFieldValue()");
                rskeyField = string.IsNullOrEmpty(rskeyField) ? string.Empty : rskeyField;
                rskeyFieldvalue = string.IsNullOrEmpty(rskeyFieldvalue) ? string.Empty : rskeyFieldvalue;
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    // Same steps as EditPublicFieldValue, but run against the main key,
                    // regKeyPath\regKeyName.
                    using (RegistryKey rkey = baseKey.OpenSubKey(regKeyPath + "\\" + regKeyName, true))
                    {
                        if (rkey == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:EditFieldValue():Registry entry for " + regKeyPath + "\\" + regKeyName + " not found!");
                            throw new Exception("Registry entry for " + regKeyPath + "\\" + regKeyName + "  not found!");
                        }
                        rkey.SetValue(rskeyField, rskeyFieldvalue, RegistryValueKind.String);
                    }
                }
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::EditFieldValue()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:EditFieldValue():Exception occurred while editing the registry field");
                throw;
            }
        }

        /// <summary>
        /// To delete the registry key
        /// </summary>
        /// <param name="rskey">The rskey.</param>
        public void DeleteSubKey(string rskey)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::DeleteSubKey()");
                rskey = string.IsNullOrEmpty(rskey) ? string.Empty : rskey;
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    // The name to delete is resolved relative to the main key, not to regKeyPath.
                    using (RegistryKey rkey = baseKey.OpenSubKey(regKeyPath + "\\" + regKeyName, true))
                    {
                        if (rkey == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:DeleteSubKey():Registry entry for " + regKeyPath + "\\" + regKeyName + " not found!");
                            throw new Exception("Registry entry for " + regKeyPath + "\\" + regKeyName + "  not found!");
                        }
                        // RegistryKey.DeleteSubKey throws when the named subkey has child keys or
                        // does not exist; that exception reaches the catch below, is logged and is
                        // rethrown.
                        rkey.DeleteSubKey(rskey);
                    }
                }
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::DeleteSubKey()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:DeleteSubKey():Exception occurred while deleting the sub key");
                throw;
            }
        }

        /// <summary>
        /// To delete the entire field value of particular field.
        /// </summary>
        /// <param name="rk">The rk.</param>
        /// <param name="field">The field.</param>
        public void DeleteFieldValue(RegistryKey rk, string field)
        {

            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::DeleteFieldValue()");
                // A null key, or a key with no subkeys, is left untouched. The caller keeps
                // ownership of rk, and this method never disposes it.
                if (rk != null && rk.SubKeyCount > 0)
                {
                    // First pass, over direct children only. For example, with children "fooBar"
                    // and "baz" and field "bar", only fooBar has its value named "bar" deleted.
                    foreach (string str in rk.GetSubKeyNames())
                    {
                        // The match tests subkey names, and the field is deleted from each
                        // matching subkey. The comparison lowercases only the subkey
                        // name, so field must be lowercase to match.
                        if (str.ToLower().Contains(field))
                        {
                            using (RegistryKey matchKey = rk.OpenSubKey(str, true))
                            {
                                // RegistryKey.DeleteValue throws when the matching child has no
                                // value of that name, which ends the whole walk at that point
                                // through the catch below.
                                matchKey.DeleteValue(field);
                            }
                        }
                    }

                    // Second pass: recurse into each child, so the match-and-delete step runs
                    // again one level deeper. Keys that have no children are handled only by their
                    // parent's first pass.
                    foreach (string str in rk.GetSubKeyNames())
                    {
                        // Each subkey is opened writable and disposed after the recursive call.
                        using (RegistryKey subKey = rk.OpenSubKey(str, true))
                        {
                            // A child with no subkeys is skipped, because the recursive call would
                            // find nothing to do in it.
                            if (subKey.SubKeyCount > 0)
                            {
                                this.DeleteFieldValue(subKey, field);
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::DeleteFieldValue()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:DeleteFieldValue():Exception occurred while deleting the field value");
                throw;
            }
        }

        /// <summary>
        /// Creates the new registry key.
        /// </summary>
        /// <param name="regKey">The reg key.</param>
        public void CreateNewRegistryKey(string regKey)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "Begin::RegistryClass::CreateNewRegistryKey()");
                regKey = string.IsNullOrEmpty(regKey) ? string.Empty : regKey;
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (RegistryKey rkey = baseKey.OpenSubKey(regKeyPath + "\\" + regKeyName, true))
                    {
                        if (rkey == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:CreateNewRegistryKey():Registry entry for " + regKeyPath + "\\" + regKeyName + " not found!");
                            throw new Exception("Registry entry for " + regKeyPath + "\\" + regKeyName + "  not found!");
                        }
                        // RegistryKey.CreateSubKey opens the key if it already exists, so a
                        // duplicate name does not fail. A nested name with backslashes creates
                        // each missing level below the main key.
                        rkey.CreateSubKey(regKey);
                    }
                }
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::CreateNewRegistryKey()");
            }
            catch
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:CreateNewRegistryKey():Exception occurred while creating new registry key");
                throw;
            }
        }

        /// <summary>
        /// Gets the registry field value and no need to pass the local machine and registry path.
        /// </summary>
        /// <param name="rskey">The rskey.</param>
        /// <param name="rskeyvalue">The rskeyvalue.</param>
        /// <returns>To get the registry field value and no need to pass the local machine and registry path.</returns>
        private string GetRegistryFieldValue(string rskey, string rskeyvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "Begin::RegistryClass::GetRegistryFieldValue()");
                rskeyvalue = string.IsNullOrEmpty(rskeyvalue) ? string.Empty : rskeyvalue;
                // A null or empty key means the main key. Any other name is resolved beside the
                // main key under regKeyPath, not inside it. For example, with regKeyPath "P",
                // regKeyName "M" and rskey "X", the key opened is "P\X"; with rskey null it is
                // "P\M".
                rskey = string.IsNullOrEmpty(rskey) ? regKeyPath + "\\" + regKeyName : regKeyPath + "\\" + rskey;
                string value = string.Empty;
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    // Opened read-only, because only a value is read.
                    using (RegistryKey rkey = baseKey.OpenSubKey(rskey))
                    {
                        if (rkey == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:GetRegistryFieldValue():Registry entry for " + rskey + " not found!");
                            throw new Exception("Registry entry for " + rskey + "  not found!");
                        }

                        // GetValue with a null default tells a missing value apart from a present
                        // one, and a missing value is treated as an error rather than returned as
                        // empty.
                        if (rkey.GetValue(rskeyvalue, null) == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:GetRegistryFieldValue():Registry entry for " + rskeyvalue + "  not found!");
                            throw new Exception("Registry entry for " + rskeyvalue + " not found!");
                        }
                        // The value is read a second time and converted with ToString, so a DWORD
                        // holding 5 comes back as "5".
                        value = rkey.GetValue(rskeyvalue).ToString();
                    }
                }
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::GetRegistryFieldValue()");
                return value;
            }
            catch (Exception)
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:GetRegistryFieldValue():Exception occurred while getting registry field value");
                throw;
            }
        }

        /// <summary>
        /// Gets the registry public field value and no need to pass the local machine and registry path.
        /// </summary>
        /// <param name="rskey">The rskey.</param>
        /// <param name="rskeyvalue">The rskeyvalue.</param>
        /// <returns>To get the registry public field value and no need to pass the local machine and registry path.</returns>
        private string GetRegistryPublicFieldValue(string rskey, string rskeyvalue)
        {
            try
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "Begin::RegistryClass::GetRegistryPublicFieldValue()");
                rskeyvalue = string.IsNullOrEmpty(rskeyvalue) ? string.Empty : rskeyvalue;
                // Resolves names the same way as the main-key overload, except that a null or
                // empty key means regKeyPath\regPublicKeyName.
                rskey = string.IsNullOrEmpty(rskey) ? regKeyPath + "\\" + regPublicKeyName : regKeyPath + "\\" + rskey;
                string value = string.Empty;
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (RegistryKey rkey = baseKey.OpenSubKey(rskey))
                    {
                        if (rkey == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:GetRegistryPublicFieldValue():Registry entry for " + rskey + " not found!");
                            throw new Exception("Registry entry for " + rskey + "  not found!");
                        }
                        // As in the main-key overload, a missing value raises an exception instead
                        // of returning an empty string.
                        if (rkey.GetValue(rskeyvalue, null) == null)
                        {
                            NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "RegistryClass:GetRegistryPublicFieldValue():Registry entry for " + rskeyvalue + "  not found!");
                            throw new Exception("Registry entry for " + rskeyvalue + " not found!");
                        }
                        value = rkey.GetValue(rskeyvalue).ToString();
                    }
                }
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.General, "End::RegistryClass::GetRegistryPublicFieldValue()");
                return value;
            }
            catch (Exception)
            {
                NordaVoExceptionAndLogger.Log(IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging.NordavoLogCategory.Exception, "Exception::RegistryClass:GetRegistryPublicFieldValue():Exception occurred while getting registry field value");
                throw;
            }
        }
    }

}
