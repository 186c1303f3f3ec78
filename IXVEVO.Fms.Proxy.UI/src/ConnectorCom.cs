namespace IXVEVO.Fms.Proxy.UI
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Proxy.Common;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;
    using System.ServiceProcess;

    /// <summary>
    /// This is for backward compatability for the older UI.
    /// </summary>
    public class ConnectorCom : ICloudConnectorCallback, IConnector
    {

        /// <summary>
        /// Each call makes at most two attempts. That allows one reconnect after a broken channel
        /// before giving up.
        /// </summary>
        private const int RETRIES = 2;

        /// <summary>
        /// Null means "reconnect on next use". OnStatusChanged and both retry helpers clear it to
        /// force a new channel.
        /// </summary>
        private ICloudConnector service;
        private IConnectionFactory connectionFactory;

        /// <summary>
        /// Initializes instance.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "status")]
        public ConnectorCom()
            : this(new ConnectionFactory())
        {
        }
        
        /// <summary>
        /// The factory is injected so that tests can supply their own channels. A failed Create
        /// here leaves service null, and the first call reconnects.
        /// </summary>
        internal ConnectorCom(IConnectionFactory connectionFactory)
        {
            this.connectionFactory = connectionFactory;
            // This instance is passed as the duplex callback, so the service can call
            // OnStatusChanged on it.
            this.service = this.connectionFactory.Create(this);
        }

        /// <summary>
        /// Raises the status changed.
        /// </summary>
        /// <param name="newStatus">The new status.</param>
        /// <param name="timestamp">When some portion of the service changed status.</param>
        public void OnStatusChanged(ConnectorStatus newStatus, DateTime timestamp)
        {
            // Handlers run first and the channel is dropped afterwards. A handler that reads
            // Status therefore still uses the old channel.
            StatusChangedEventArgs eventArgs = new StatusChangedEventArgs(newStatus, timestamp);

            // For thread safety, first copy the event into a local variable
            var localEvent = StatusChanged;

            // Only fire the event if there are any handlers
            if (localEvent != null)
            {
                // Raise the event on this thread (for UI, insure this call
                //  is GUI Thread-Safe)
                localEvent(this, eventArgs);
            }

            // If the Operating Component (uhmm.. yeah service) is down...
            if (newStatus == ConnectorStatus.ServiceDown)
            {
                // Force a reconnect when querying the GetStatus value
                service = null;
            }
        }

        /// <summary>
        /// Occurs when status changes in the proxy or connection to the proxy.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Introduce a try-catch algorithm that tries to communicate, then failing, discards
        /// the communication object service then tries again.
        /// </summary>
        /// <typeparam name="T">The type of object to get/set</typeparam>
        /// <param name="property">A function that does the communication and returns a value.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void JaccSetCommuncationWithRetry<T>(Func<T> property)
        {
            // See if we can communicate, then return the value or default...
            for (int a = 0; a < RETRIES; a++)
            {
                // Communcation object to the service is broken, repair..
                if (null == service)
                {
                    // If Create returns null on both attempts, a CommunicationException reaches
                    // the caller.
                    service = connectionFactory.Create(this);
                }

                if (null == service && a == RETRIES - 1)
                {
                    throw new CommunicationException("Unable to connect to the connector service.");
                }

                // The communication object service initialization did not fail, so we can retrieve a value.
                if (null != service)
                {
                    // After a failure the channel is dropped, and the next iteration reconnects
                    // before trying again.
                    try
                    {
                        // Do whatever the client ObjectType specified....
                        property();

                    }
                    catch (Exception)
                    {
                        // Cause service repair...
                        service = null;
                        // Only the failure on the last attempt is rethrown. With RETRIES at 2, the
                        // first failure is hidden and the second one reaches the caller.
                        if (a == RETRIES - 1)
                        {
                            throw;
                        }
                        continue;
                    }

                    // Set some value or call some method successfully, 
                    break;
                }
            }
        }

        /// <summary>
        /// Introduce a try-catch algorithm that tries to communicate, then failing, discards
        /// the communication object service then tries again.
        /// </summary>
        /// <typeparam name="T">The type of object to get/set</typeparam>
        /// <param name="property">A function that does the communication and returns a value.</param>
        /// <param name="defaultValue">The default value to return if communication fails</param>
        /// <returns>
        /// The ObjectType as specified in the client or.
        /// The default value specified if all communication fails.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private T JaccGetCommuncationWithRetry<T>(Func<T> property, T defaultValue)
        {
            // Unlike the setter helper, this one never throws on communication failure. It returns
            // defaultValue once both attempts fail or cannot connect.
            int a;
            T result, error = defaultValue;

            for (a = 0; a < RETRIES; a++)
            {
                // Communcation object to the service is broken, repair..
                if (null == service)
                {
                    service = connectionFactory.Create(this);
                }

                // The communication object service initialization did not fail, so we can retrieve a value.
                if (null != service)
                {
                    // An InvalidProxyFault is rethrown on the first attempt and keeps the current
                    // channel, because the service answered and the fault is meant for the user.
                    // Every other exception triggers a reconnect.
                    try
                    {
                        // Do whatever the client ObjectType specified....
                        result = property();
                    }
                    catch (FaultException<InvalidProxyFault>)
                    {
                        // Provide proper fault message to user...
                        throw;
                    }
                    catch (Exception)
                    {
                        // Cause service repair...
                        service = null;
                        // A failure on the last attempt falls through to return defaultValue.
                        continue;
                    }

                    // Return value gotten or whatever the client was specified to get...
                    return result;
                }
            }

            // Return error message gotten or whatever the client was specified to get...
            return error;
        }

        /// <summary>
        /// Gets the service status.
        /// </summary>
        /// <value>
        /// The service status values can be enumerated using the <see cref="ConnectorStatus"/> type.
        /// Default Value: <see cref="ConnectorStatus.ServiceDown"/>.
        /// </value>
        public ConnectorStatus Status
        {
            get
            {
                // If the service cannot be reached, ServiceDown is reported rather than an
                // exception.
                ConnectorStatus result = JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.Status;
                }, ConnectorStatus.ServiceDown);

                return result;
            }
        }

        /// <summary>
        /// Gets or sets the cloud proxy configuration.
        /// </summary>
        /// <value>
        /// A <see cref="CloudProxyIdentification"/> value which is the service proxy configuration.
        /// </value>
        public CloudProxyIdentification Configuration
        {
            get
            {
                // Null means the configuration could not be read, not that it is empty.
                return JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.Configuration;
                }, null);
            }

            set
            {
                // Unlike the getter, a setter failure on the final attempt is thrown to the
                // caller.
                JaccSetCommuncationWithRetry(() =>
                {
                    // Set some value...
                    return service.Configuration = value;
                });
            }
        }

        /// <summary>
        /// Gets or sets the web proxy information.
        /// </summary>
        /// <value>
        /// A <see cref="WebProxyInformation"/> value which is the service web proxy configuration.
        /// </value>
        public WebProxyInformation WebProxyInformation
        {
            get
            {
                // Null means the web proxy settings could not be read.
                return JaccGetCommuncationWithRetry(() =>
                {
                    //  Expect the proxy to report correct the web proxy...
                    return service.WebProxyInformation;
                }, null);
            }

            set
            {
                // Unlike the getter, a setter failure on the final attempt is thrown to the
                // caller.
                JaccSetCommuncationWithRetry(() =>
                {
                    // Set some value...
                    return service.WebProxyInformation = value;
                });
            }
        }

        /// <summary>
        /// Gets the diagnostic result for the service operation.
        /// </summary>
        /// <value>
        /// An an array of <see cref="ConnectionDiagnosisResult"/> giving service operation status.
        /// There will be 1 element; value noted below.
        /// </value>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We see all exceptions as the same failure here.")]
        public IList<ConnectionDiagnosisResult> ServiceDiagnosisResults
        {
            // This queries the local Windows service directly and not through the channel, so it
            // works even when the connector is unreachable. It always returns exactly one element.
            get 
            {
                ServiceControllerStatus status;

                var diagnosisResults = new List<ConnectionDiagnosisResult>();
                ConnectionDiagnosisResult diagResult;

                try
                {
                    // The ServiceController is disposed right after Status is read. If the service
                    // is missing, or access is denied, reading Status throws.
                    using (ServiceController serviceController = new ServiceController("IXVEVO JetAdvantage Management Connector"))
                    {
                        status = serviceController.Status;
                    }
                }
                catch (Exception)
                {
                    // Any exception is reported as ServiceNotInstalled, including failures that
                    // are not about installation.
                    diagResult = new ConnectionDiagnosisResult
                    {
                        Item = ConnectionDiagnosisItem.Service,
                        Error = ConnectionDiagnosisResultError.ServiceNotInstalled,
                        State = ConnectionDiagnosisResultState.Fail
                    };
                    diagnosisResults.Add(diagResult);

                    return diagnosisResults;
                }

                switch (status)
                {
                    case ServiceControllerStatus.Running:
                        diagResult = new ConnectionDiagnosisResult
                        {
                            Item = ConnectionDiagnosisItem.Service,
                            Error = ConnectionDiagnosisResultError.ServicePassed,
                            State = ConnectionDiagnosisResultState.Pass
                        };
                        break;

                    // Stopped, paused and pending states are all reported as ServiceNotInstalled
                    // with Fail, the same as a missing service.
                    default:
                        diagResult = new ConnectionDiagnosisResult
                        {
                            Item = ConnectionDiagnosisItem.Service,
                            Error = ConnectionDiagnosisResultError.ServiceNotInstalled,
                            State = ConnectionDiagnosisResultState.Fail
                        };
                        break;
                }

                diagnosisResults.Add(diagResult);

                return diagnosisResults;
            }
        } // ServiceDiagnosisResults

        /// <summary>
        /// Gets the configuration diagnostic results for the JAC application.
        /// </summary>
        /// <remarks>
        /// Getter requires elevated permissions.
        /// </remarks>
        /// <value>
        /// An array of <see cref="ConnectionDiagnosisResult"/> giving service configuration status.
        /// The following elements are defined: <br />
        /// Tenant<br />
        /// Tenant Registration Code<br />
        /// Cloud Identifier<br />
        /// Server<br />
        /// Device<br />
        /// Account<br />
        /// Partition<br />
        /// </value>
        public IList<ConnectionDiagnosisResult> ConfigFileDiagnosisResults
        {
            get
            {
                // A null result from a failed call becomes an empty list, so callers cannot tell
                // "no results" from "service unreachable".
                IList<ConnectionDiagnosisResult> results = JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.ConfigFileDiagnosisResults;
                }, null);

                List<ConnectionDiagnosisResult> a = new List<ConnectionDiagnosisResult>();

                if (null != results)
                {
                    for (int i = 0; i < results.Count; ++i)
                    {
                        ConnectionDiagnosisResult temp = results[i];
                        a.Add(temp);
                    }
                }

                return a;

            }
        }

        /// <summary>
        /// Gets the proxy configuration diagnostic results.
        /// </summary>
        /// <value>
        /// An array of <see cref="ConnectionDiagnosisResult"/> giving service configuration status.
        /// The following elements are defined: <br/>
        /// HTTP(s) Proxy URL
        /// HTTP(s) Proxy Authentication
        /// </value>
        public IList<ConnectionDiagnosisResult> ProxyDiagnosisResults
        {
            get
            {
                // A null result from a failed call becomes an empty list.
                IList<ConnectionDiagnosisResult> results = JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.ProxyDiagnosisResults;
                }, null);

                List<ConnectionDiagnosisResult> a = new List<ConnectionDiagnosisResult>();

                if (null != results)
                {
                    for (int i = 0; i < results.Count; ++i)
                    {
                        ConnectionDiagnosisResult temp = results[i];
                        a.Add(temp);
                    }
                }

                return a;

            }
        }

        /// <summary>
        /// Gets the diagnosis result for FMS connections.
        /// </summary>
        /// <value>
        /// An array of HTTPS <see cref="ConnectionDiagnosisResult"/> giving service proxy network communications status<br/>.
        /// The following elements are defined. Please see see method <see cref="CModelClientProxyContext.TestFmsConnections"/> for error detail.<br/>
        /// Firemonitor connection<br/>
        /// FiredController connection<br/>
        /// FiredSettings connection<br/>
        /// FiredMessaging connection<br/>
        /// </value>
        public IList<ConnectionDiagnosisResult> FmsConnectionDiagnosisResults
        {
            get
            {
                // A null result from a failed call becomes an empty list.
                IList<ConnectionDiagnosisResult> results = JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.FmsConnectionDiagnosisResults;
                }, null);

                List<ConnectionDiagnosisResult> a = new List<ConnectionDiagnosisResult>();

                if (null != results)
                {
                    for (int i = 0; i < results.Count; ++i)
                    {
                        ConnectionDiagnosisResult temp = results[i];
                        a.Add(temp);
                    }
                }

                return a;

            }
        }

        /// <summary>
        /// Gets the diagnosis result for registration services connections.
        /// </summary>
        /// <value>
        /// An array of HTTPS <see cref="ConnectionDiagnosisResult"/> giving service proxy network communications status<br/>.
        /// The following elements are defined. Please see see method <see cref="CModelClientProxyContext.TestRegistrationServicesConnection"/> for error detail.<br/>
        /// Tenant credential registration service connection<br/>
        /// Account Linking (ALR) connection<br/>
        /// </value>
        public IList<ConnectionDiagnosisResult> RegistrationDiagnosisResults
        {
            get
            {
                // A null result from a failed call becomes an empty list.
                IList<ConnectionDiagnosisResult> results = JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.RegistrationDiagnosisResults;
                }, null);

                List<ConnectionDiagnosisResult> a = new List<ConnectionDiagnosisResult>();

                if (null != results)
                {
                    for (int i = 0; i < results.Count; ++i)
                    {
                        ConnectionDiagnosisResult temp = results[i];
                        a.Add(temp);
                    }
                }

                return a;
            }
        }

        /// <summary>
        /// Gets the diagnosis result for XMPP connection.
        /// </summary>
        /// <value>
        /// An array of XMPP <see cref="ConnectionDiagnosisResult"/> giving service proxy network communications status<br/>.
        /// The following elements are defined. Please see see method <see cref="CModelClientProxyContext.TestXmppConnection"/> for error detail.<br/>
        /// XMPP ports 5222/5223 connection<br/>
        /// Secured XMPP ports port 993 connection<br/>
        /// </value>
        public IList<ConnectionDiagnosisResult> XmppDiagnosisResults
        {
            get
            {
                // A null result from a failed call becomes an empty list.
                IList<ConnectionDiagnosisResult> results = JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.XmppDiagnosisResults;
                }, null);

                List<ConnectionDiagnosisResult> a = new List<ConnectionDiagnosisResult>();

                if (null != results)
                {
                    for (int i = 0; i < results.Count; ++i)
                    {
                        ConnectionDiagnosisResult temp = results[i];
                        a.Add(temp);
                    }
                }

                return a;

            }
        }

        /// <summary>
        /// Gets the diagnosis result for VeriSign Intermediate certificate  test connection.
        /// </summary>
        /// <value>
        /// An array of HTTPS <see cref="ConnectionDiagnosisResult"/> giving service proxy network communications status<br/>.
        /// The following elements are defined. Please see see method <see cref="CModelClientProxyContext.TestVeriSignSigningCertificate"/> for error detail.<br/>
        /// VeriSign Intermediate certificate test connection<br/>
        /// </value>
        public IList<ConnectionDiagnosisResult> VerisignDiagnosisResults
        {
            get
            {
                // A null result from a failed call becomes an empty list.
                IList<ConnectionDiagnosisResult> results = JaccGetCommuncationWithRetry(() =>
                {
                    // Expect the proxy to report correct service status...
                    return service.VerisignDiagnosisResults;
                }, null);

                List<ConnectionDiagnosisResult> a = new List<ConnectionDiagnosisResult>();

                if (null != results)
                {
                    for (int i = 0; i < results.Count; ++i)
                    {
                        ConnectionDiagnosisResult temp = results[i];
                        a.Add(temp);
                    }
                }

                return a;
            }
        }

        /// <summary>
        /// Puts the the proxy diagnostics results to the logs once for all results in the list.
        /// </summary>
        /// <param name="results">The results.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void PutProxyDiagnosticsResults(IList<ConnectionDiagnosisResult> results)
        {
            // This does not use the retry helpers, so it never reconnects. A null service or a
            // broken channel only causes the call to be skipped, because every exception is
            // swallowed.
            try
            {
                service.PutProxyDiagnosticResults(results);
            }
            catch
            {
                //A best effort call for informational log entries...
            }
        }
    }
}
