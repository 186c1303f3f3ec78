// Stand-in for the device library's MCO translation (McoTranslation.Message): a request of MCOs to
// one device. The stand-in reaches the device at its address ("host" or "host:port") over SNMP
// v1/v2c (NetToolWorks.Snmp) with the credentials' community: it reads the device's identity from
// the printer's standard MIB values, then gets or sets each MCO at the OID that the library's data
// file (EapDeviceLib.data) gives for its name. It keeps no cache, sends no ping (the identity read
// tells whether the device answers), and ignores the white-list setting; SNMPv3 credentials are
// not tried.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using EapDeviceLib;
using McoCommonLib.MCObjectModel;
using McoTranslation.RequestHandler;
using NetToolWorks.Snmp;

namespace McoTranslation.Message
{
    public enum RequestOperationType
    {
        None,
        Get,
        Set,
    }

    public enum ListEnableType
    {
        NoWhiteList,
    }

    public class RequestOptions
    {
        public ListEnableType WhiteListSetting { get; set; }

        public bool EnablePrePing { get; set; }

        /// <summary>How often a request that got no answer is sent again.</summary>
        public int RetryLimit { get; set; } = 2;

        /// <summary>Milliseconds to wait after a request that got no answer, before it is sent again.</summary>
        public int NetworkTimeoutSleepDelay { get; set; }

        public SnmpTimeoutOptions SnmpTimeout { get; set; } = new SnmpTimeoutOptions();
    }

    public class SnmpTimeoutOptions
    {
        /// <summary>Milliseconds to wait for the device's answer to one SNMP request.</summary>
        public int TimeoutMillis { get; set; } = 2000;
    }

    public class DeviceInformation
    {
        public string DeviceAddress { get; set; }

        public DeviceCredentials DeviceCredentials { get; set; }

        public bool PcConnectedAccess { get; set; }
    }

    public class McoDeviceRequest
    {
        private readonly DeviceInformation deviceInformation;
        private readonly List<Mco> mcos;
        private McoDeviceResponse response;

        /// <param name="deviceInformation">The device's address and credentials.</param>
        /// <param name="mcos">The MCOs to get or set.</param>
        /// <param name="useDeviceCache">Whether the library may answer from its cache; the stand-in keeps none and always asks the device.</param>
        public McoDeviceRequest(DeviceInformation deviceInformation, IEnumerable<Mco> mcos, bool useDeviceCache)
        {
            this.deviceInformation = deviceInformation;
            this.mcos = (mcos ?? Enumerable.Empty<Mco>()).ToList();
        }

        public Guid Id { get; } = Guid.NewGuid();

        public RequestOptions Options { get; set; } = new RequestOptions();

        /// <summary>When set, the device must report this model, or the request fails.</summary>
        public string ModelName { get; set; }

        /// <summary>When set, the device must report this serial number, or the request fails.</summary>
        public string SerialNumber { get; set; }

        public RequestOperationType RequestOperationType { get; set; }

        public McoDeviceRequestHandler DeviceRequestHandler { get; } = new McoDeviceRequestHandler();

        /// <summary>
        /// Runs the request on the thread pool. When the response is ready (also for a failure or a
        /// cancellation), DeviceRequestHandler raises McoDeviceRequestCompleted with this request's Id.
        /// </summary>
        public Task<McoDeviceResponse> GetResponseAsync(CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                var result = new McoDeviceResponse();
                foreach (var mco in mcos)
                {
                    result.McoResponses[mco] = new McoResponseResult();
                }
                try
                {
                    Execute(result, cancellationToken);
                }
                catch (Exception e) when (e is SocketException || e is FormatException)
                {
                    // The address names no host, or its port is not a number.
                    Fail(result, DeviceResultCode.BadDevAddress, DeviceResultReason.None, McoResultCode.Failure, McoResultReason.DeviceFailure);
                    result.DeviceResultDetails.Add("Error", e.Message);
                }
                catch (Exception e)
                {
                    Fail(result, DeviceResultCode.InternalError, DeviceResultReason.None, McoResultCode.Failure, McoResultReason.DeviceFailure);
                    result.DeviceResultDetails.Add("Error", e.Message);
                }
                Volatile.Write(ref response, result);
                DeviceRequestHandler.OnCompleted(Id);
                return result;
            });
        }

        /// <summary>The response once the request has completed; null before.</summary>
        public McoDeviceResponse GetRequestedMcoDeviceResponse()
        {
            return Volatile.Read(ref response);
        }

        private void Execute(McoDeviceResponse result, CancellationToken cancellationToken)
        {
            var address = deviceInformation?.DeviceAddress;
            if (cancellationToken.IsCancellationRequested)
            {
                Fail(result, DeviceResultCode.Cancelled, DeviceResultReason.None, McoResultCode.Cancelled, McoResultReason.None);
                return;
            }
            if (RequestOperationType == RequestOperationType.None)
            {
                Fail(result, DeviceResultCode.BadOperation, DeviceResultReason.None, McoResultCode.Failure, McoResultReason.DeviceFailure);
                return;
            }
            if (string.IsNullOrWhiteSpace(address))
            {
                Fail(result, DeviceResultCode.BadDevAddress, DeviceResultReason.None, McoResultCode.Failure, McoResultReason.DeviceFailure);
                return;
            }
            result.DeviceResultDetails.Add("Address", address);

            var table = EapDeviceManager.Table;
            var session = new SnmpSession(address, deviceInformation.DeviceCredentials ?? new DeviceCredentials(), Options);
            var model = session.Connect(DeviceTable.ModelOid);
            if (model.TimedOut)
            {
                Fail(result, DeviceResultCode.Unavailable, DeviceResultReason.CommunicationTimeout, McoResultCode.Unavailable, McoResultReason.CommunicationTimeout);
                return;
            }
            result.DeviceResultDetails.Add("SnmpVersion", session.Version);
            result.ResolvedDeviceInformation = new ResolvedDeviceInformation
            {
                ModelName = model.Text,
                SerialNumber = session.Get(DeviceTable.SerialNumberOid).Text,
                MacAddress = session.Get(DeviceTable.MacAddressOid).Hex,
            };
            if (!Matches(ModelName, result.ResolvedDeviceInformation.ModelName) || !Matches(SerialNumber, result.ResolvedDeviceInformation.SerialNumber))
            {
                Fail(result, DeviceResultCode.BadDevAddress, DeviceResultReason.DeviceIdentityMismatch, McoResultCode.Failure, McoResultReason.DeviceFailure);
                return;
            }

            foreach (var mco in mcos)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Fail(result, DeviceResultCode.Cancelled, DeviceResultReason.None, McoResultCode.Cancelled, McoResultReason.None);
                    return;
                }
                var itemResult = result.McoResponses[mco];
                var item = table.Find(mco.Name);
                if (item == null)
                {
                    Set(itemResult, McoResultCode.NotSupported, McoResultReason.UnsupportedItem);
                    continue;
                }
                itemResult.ResultDetails.Add("Oid", item.Oid);
                if (RequestOperationType == RequestOperationType.Get)
                {
                    GetItem(session, mco, item, itemResult);
                }
                else
                {
                    SetItem(session, mco, item, itemResult);
                }
            }

            var failed = result.McoResponses.Values.FirstOrDefault(r => r.ResultCode != McoResultCode.Success);
            result.ResponseResultCode = failed?.ResultCode ?? McoResultCode.Success;
            result.ResponseResultReason = failed?.ResultReason ?? McoResultReason.None;
            if (result.McoResponses.Values.Any(r => r.ResultReason == McoResultReason.CommunicationTimeout))
            {
                // The device stopped answering during the request.
                result.DeviceResultCode = DeviceResultCode.Unavailable;
                result.DeviceResultReason = DeviceResultReason.CommunicationTimeout;
            }
        }

        private static void GetItem(SnmpSession session, Mco mco, DeviceItem item, McoResponseResult itemResult)
        {
            var outcome = session.Get(item.Oid);
            if (outcome.TimedOut)
            {
                Set(itemResult, McoResultCode.Unavailable, McoResultReason.CommunicationTimeout);
            }
            else if (outcome.Error == SnmpErrorStatus.NoSuchName || (outcome.Error == null && outcome.Text == null))
            {
                // v1 answers noSuchName, v2c a noSuchObject/noSuchInstance value.
                Set(itemResult, McoResultCode.NotSupported, McoResultReason.NotPresent);
            }
            else if (outcome.Error != null)
            {
                itemResult.ResultDetails.Add("SnmpError", outcome.Error.ToString());
                Set(itemResult, McoResultCode.Failure, McoResultReason.DeviceError);
            }
            else
            {
                mco.Value = item.Oid == DeviceTable.MacAddressOid ? outcome.Hex : outcome.Text;
                Set(itemResult, McoResultCode.Success, McoResultReason.None);
            }
        }

        private static void SetItem(SnmpSession session, Mco mco, DeviceItem item, McoResponseResult itemResult)
        {
            var text = Convert.ToString(mco.Value ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture);
            SnmpVariable variable;
            if (item.SetType == "Integer")
            {
                text = item.Values.TryGetValue(text, out string number) ? number : text;
                if (!int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int value))
                {
                    Set(itemResult, McoResultCode.Failure, McoResultReason.InvalidValue);
                    return;
                }
                variable = new SnmpIntegerVariable(item.Oid, value);
            }
            else
            {
                variable = new SnmpOctetStringVariable(item.Oid, System.Text.Encoding.UTF8.GetBytes(text));
            }

            var outcome = session.Set(variable);
            if (outcome.TimedOut)
            {
                Set(itemResult, McoResultCode.Unavailable, McoResultReason.CommunicationTimeout);
                return;
            }
            switch (outcome.Error)
            {
                case null:
                    mco.Value = outcome.Text;
                    Set(itemResult, McoResultCode.Success, McoResultReason.None);
                    return;
                case SnmpErrorStatus.NoSuchName:
                case SnmpErrorStatus.ReadOnly:
                case SnmpErrorStatus.NotWritable:
                case SnmpErrorStatus.NoAccess:
                case SnmpErrorStatus.NoCreation:
                    Set(itemResult, McoResultCode.Failure, McoResultReason.NotWritable);
                    break;
                case SnmpErrorStatus.BadValue:
                case SnmpErrorStatus.WrongType:
                case SnmpErrorStatus.WrongLength:
                case SnmpErrorStatus.WrongEncoding:
                case SnmpErrorStatus.WrongValue:
                case SnmpErrorStatus.InconsistentValue:
                    Set(itemResult, McoResultCode.Failure, McoResultReason.InvalidValue);
                    break;
                default:
                    Set(itemResult, McoResultCode.Failure, McoResultReason.DeviceError);
                    break;
            }
            itemResult.ResultDetails.Add("SnmpError", outcome.Error.ToString());
        }

        private static bool Matches(string expected, string reported)
        {
            return string.IsNullOrEmpty(expected) || string.Equals(expected.Trim(), reported?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static void Set(McoResponseResult itemResult, McoResultCode code, McoResultReason reason)
        {
            itemResult.ResultCode = code;
            itemResult.ResultReason = reason;
        }

        /// <summary>The device as a whole failed: every MCO and the response get the same result.</summary>
        private static void Fail(McoDeviceResponse result, DeviceResultCode deviceCode, DeviceResultReason deviceReason, McoResultCode code, McoResultReason reason)
        {
            result.DeviceResultCode = deviceCode;
            result.DeviceResultReason = deviceReason;
            result.ResponseResultCode = code;
            result.ResponseResultReason = reason;
            foreach (var itemResult in result.McoResponses.Values)
            {
                Set(itemResult, code, reason);
            }
        }
    }
}
