/*
 * Runs three checks of a connector's health and reports each one as a list of
 * ConnectionDiagnosisResult entries, each tagged with an item, an error code and a state.
 * ConfigurationTest and RegistrationTest both find the same XML config file through
 * DirectoryFinder, load it and read the property elements under its root. The first checks the
 * shape of every property, and the second checks only that a non-blank RegistrationKey value
 * exists. ConnectionTest runs the injected IConnectionDiagnostic checks through RunTests and wraps
 * their single combined result in a list. The injected checks are the only state kept between
 * calls, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Every path through each public method returns a new list holding exactly one result, so a
    /// caller can read the first entry.
    /// </summary>
    public class ConnectorDiagnostics : IConnectorDiagnostics
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(ConnectorDiagnostics));
        /// <summary>
        /// ConnectionTest enumerates this sequence again on each call and runs the checks in
        /// enumeration order.
        /// </summary>
        private readonly IEnumerable<IConnectionDiagnostic> connectionDiagnostics;

        public ConnectorDiagnostics(IEnumerable<IConnectionDiagnostic> connectionDiagnostics)
        {
            this.connectionDiagnostics = connectionDiagnostics;
        }

        /// <summary>
        /// Combines a sequence of checks into one result. The first Failed result ends the run and
        /// is returned at once. Otherwise the kept result is the last Warning seen, or the first
        /// result if no check warned. For example, Success, Warning, Success yields the Warning;
        /// Success, Success yields the first Success; an empty sequence yields null.
        /// </summary>
        private static ConnectionDiagnosisResult RunTests(IEnumerable<IDiagnostic> tests)
        {
            ConnectionDiagnosisResult testresult = null;

            foreach (IDiagnostic validation in tests)
            {
                ConnectionDiagnosisResult result = validation.RunTest();
                // Checks that come after a failing one are not run.
                if (result.State == ConnectionDiagnosisResultState.Failed)
                {
                    // if even one test fails, then return it
                    return result;
                }
                // Once a result is stored, only a Warning can replace it, so a later Success never
                // hides an earlier Warning.
                if (testresult == null || result.State == ConnectionDiagnosisResultState.Warning)
                {
                    // keep the first result, replaced by the latest warning
                    testresult = result;
                }
            }

            return testresult;
        }

        /// <summary>
        /// Checks the config file's structure and stops at the first problem it finds. A missing
        /// file is only a Warning, while an unparsable file or an empty property list is a Failed
        /// LoadFailure.
        /// </summary>
        public IList<ConnectionDiagnosisResult> ConfigurationTest()
        {
            Tracer.InfoMsg("ConnectorDiagnostics: entering ConfigurationTest.");
            var results = new List<ConnectionDiagnosisResult>();
            string configPath = DirectoryFinder.GetDynamicConfigDirectory("IXVEVO.JAMC.Config.xml");
            if (!File.Exists(configPath))
            {
                Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file not found.");
                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.NotFound, State = ConnectionDiagnosisResultState.Warning
                });
                return results;
            }

            var xmlDoc = new XmlDocument();
            try
            {
                // Only XmlException is caught here; any other exception from Load reaches the
                // caller.
                xmlDoc.Load(configPath);
            }
            catch (XmlException e)
            {
                Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file can not be loaded.", e);
                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.LoadFailure, State = ConnectionDiagnosisResultState.Failed
                });
                return results;
            }
            var configProps = new Dictionary<string, string>();

            // Selects only the direct children of the root element that are named property; a root
            // with none of them is reported as a load failure.
            XmlNodeList propList = xmlDoc.DocumentElement.SelectNodes("property");
            if (propList == null || propList.Count == 0)
            {
                Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file can not be loaded, proplist is null.");
                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.LoadFailure, State = ConnectionDiagnosisResultState.Failed
                });
                return results;
            }

            // Each property must hold exactly one type child and one value child. The checks run
            // in the order missing type, missing value, extra type, extra value, and the first one
            // hit ends the test.
            foreach (XmlElement prop in propList)
            {
                string name;
                name = prop.GetAttribute("name");
                XmlNodeList type = prop.SelectNodes("type");
                XmlNodeList value = prop.SelectNodes("value");
                if (type == null || type.Count == 0)
                {
                    Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file can not be loaded, property " + name + " is missing type node.");
                    results.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.PropertyMissing, State = ConnectionDiagnosisResultState.Failed
                    });
                    return results;
                }
                if (value == null || value.Count == 0)
                {
                    Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file can not be loaded, property " + name + " is missing value node.");
                    results.Add(new ConnectionDiagnosisResult()
                    {
                        Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.PropertyMissing, State = ConnectionDiagnosisResultState.Failed
                    });
                    return results;
                }
                // This is reached only with two or more type nodes, because zero returned above,
                // and it is reported as a Warning rather than Failed.
                if (type.Count != 1)
                {
                    Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file has an invalid node - " + name);
                    Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file has an invalid node - " + name + " it has zero or more than one type nodes");
                    results.Add(new ConnectionDiagnosisResult() { Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.PropertyMissing, State = ConnectionDiagnosisResultState.Warning });
                    return results;
                }
                if (value.Count != 1)
                {
                    Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file has an invalid node - " + name + " it has zero or more than one value nodes");
                    results.Add(new ConnectionDiagnosisResult() { Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.PropertyMissing, State = ConnectionDiagnosisResultState.Warning });
                    return results;
                }
                // configProps records the names seen so far only to detect duplicates; its values
                // are not read later in this method.
                if (!configProps.ContainsKey(name))
                {
                    configProps.Add(name, value[0].InnerText);
                }
                else
                {
                    // A repeated name makes the later value win in the dictionary, but the test
                    // returns a Warning here, so properties after the duplicate are not checked.
                    configProps[name] = value[0].InnerText;
                    Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file has a duplicate entry - " + name);
                    results.Add(new ConnectionDiagnosisResult() { Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.PropertyMissing, State = ConnectionDiagnosisResultState.Warning });
                    return results;
                }
            }
            // The list is still empty here because every problem above returned early, so
            // finishing the loop always adds a Success entry.
            if (results.Count == 0)
            {
                Tracer.InfoMsg("ConnectorDiagnostics: ConfigurationTest - Config file check successful");
                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.ConfigFile, Error = ConnectionDiagnosisResultError.NoError, State = ConnectionDiagnosisResultState.Success
                });
            }
            Tracer.InfoMsg("ConnectorDiagnostics: exiting ConfigurationTest.");
            return results;
        }

        /// <summary>
        /// Returns a one-element list holding the combined result from RunTests; with no injected
        /// checks, that element is null.
        /// </summary>
        public IList<ConnectionDiagnosisResult> ConnectionTest()
        {
            return new List<ConnectionDiagnosisResult>() { RunTests(connectionDiagnostics) };
        }

        /// <summary>
        /// Passes only when the config file loads and has a RegistrationKey property whose first
        /// value is not blank. A missing or unparsable file gives NoRegKeyFound, and an empty
        /// property list gives RequiredFieldsMissing, all with state Failed.
        /// </summary>
        public IList<ConnectionDiagnosisResult> RegistrationTest()
        {
            Tracer.InfoMsg("ConnectorDiagnostics: entering RegistrationTest.");
            var results = new List<ConnectionDiagnosisResult>();
            string configPath = DirectoryFinder.GetDynamicConfigDirectory("IXVEVO.JAMC.Config.xml");
            if (!File.Exists(configPath))
            {
                Tracer.InfoMsg("ConnectorDiagnostics: RegistrationTest - Config file not found.  Therefore, RegKey is missing.");
                results.Add(new ConnectionDiagnosisResult() { Item = ConnectionDiagnosisItem.RegistrationKey, Error = ConnectionDiagnosisResultError.NoRegKeyFound, State = ConnectionDiagnosisResultState.Failed });
                return results;
            }

            var xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(configPath);
            }
            catch (XmlException e)
            {
                Tracer.InfoMsg("ConnectorDiagnostics: RegistrationTest - Config file can not be loaded.  Therefore, RegKey is missing.", e);
                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.RegistrationKey, Error = ConnectionDiagnosisResultError.NoRegKeyFound, State = ConnectionDiagnosisResultState.Failed
                });
                return results;
            }
            var configProps = new Dictionary<string, string>();

            XmlNodeList propList = xmlDoc.DocumentElement.SelectNodes("property");
            if (propList == null || propList.Count == 0)
            {
                Tracer.InfoMsg("ConnectorDiagnostics: RegistrationTest - Config file can not be loaded, proplist is null.  Therefore required fields are missing");
                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.RegistrationKey, Error = ConnectionDiagnosisResultError.RequiredFieldsMissing, State = ConnectionDiagnosisResultState.Failed
                });
                return results;
            }

            // Unlike ConfigurationTest, this loop accepts malformed properties: entries with no
            // value child are skipped, and for repeated names the first value is kept.
            foreach (XmlElement prop in propList)
            {
                string name = prop.GetAttribute("name");
                XmlNodeList value = prop.SelectNodes("value");
                if (!configProps.ContainsKey(name) && value != null && value.Count > 0)
                {
                    configProps.Add(name, value[0].InnerText);
                }
            }
            string regKey;
            // TryGetValue leaves regKey null when the key is absent, and the null-conditional Trim
            // then also gives null. So an absent, empty or whitespace-only key, such as three
            // spaces, all fail the test.
            configProps.TryGetValue("RegistrationKey", out regKey);
            if (string.IsNullOrEmpty(regKey?.Trim()))
            {
                Tracer.InfoMsg("ConnectorDiagnostics: RegistrationTest - Config file is missing a registration key");

                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.RegistrationKey, Error = ConnectionDiagnosisResultError.NoRegKeyFound, State = ConnectionDiagnosisResultState.Failed
                });
                return results;
            }

            Tracer.InfoMsg("ConnectorDiagnostics: RegistrationTest - Config file registration key valid");
            // This is always true at this point, so a valid key always adds a Success entry.
            if (results.Count == 0)
            {
                Tracer.InfoMsg("ConnectorDiagnostics: RegistrationTest - Config file check successful");
                results.Add(new ConnectionDiagnosisResult()
                {
                    Item = ConnectionDiagnosisItem.RegistrationKey, Error = ConnectionDiagnosisResultError.NoError, State = ConnectionDiagnosisResultState.Success
                });
            }
            Tracer.InfoMsg("ConnectorDiagnostics: exiting RegistrationTest.");
            return results;
        }
    }
}
