// Stand-in for the NetToolWorks SNMP library: PDUs and SNMP v1/v2c messages with their BER
// encoding. Enum names carry the forms that the callers use (PascalCase and lower-case error
// statuses; PduType and PduBase.SnmpPduType for the PDU kind).
using System.Linq;

namespace NetToolWorks.Snmp
{
    /// <summary>PDU kinds, valued as their context tags on the wire.</summary>
    public enum PduType
    {
        Get = 0xA0,
        GetNext = 0xA1,
        Response = 0xA2,
        Set = 0xA3,
        Notification = 0xA4,
        GetBulk = 0xA5,
        InformRequest = 0xA6,
        SNMPv2Trap = 0xA7,
        Report = 0xA8,
    }

    /// <summary>Error statuses, valued as their wire codes.</summary>
    public enum SnmpErrorStatus
    {
        NoError = 0, TooBig = 1, NoSuchName = 2, BadValue = 3, ReadOnly = 4, GeneralError = 5, NoAccess = 6,
        WrongType = 7, WrongLength = 8, WrongEncoding = 9, WrongValue = 10, NoCreation = 11, InconsistentValue = 12,
        ResourceUnavailable = 13, CommitFailed = 14, UndoFailed = 15, AuthorizationError = 16, NotWritable = 17,
        InconsistentName = 18,
        noError = NoError, tooBig = TooBig, noSuchName = NoSuchName, authorizationError = AuthorizationError,
    }

    public abstract class PduBase
    {
        /// <summary>The PDU kinds under the name the older callers use.</summary>
        public static class SnmpPduType
        {
            public const PduType Response = PduType.Response;
            public const PduType Report = PduType.Report;
        }

        protected PduBase(PduType type)
        {
            Type = type;
        }

        public PduType Type { get; }

        public SnmpVariableCollection Variables { get; set; } = new SnmpVariableCollection();
    }

    public abstract class CommonPduBase : PduBase
    {
        protected CommonPduBase(PduType type) : base(type) { }

        public int RequestID { get; set; }

        public SnmpErrorStatus ErrorStatus { get; set; }

        public int ErrorIndex { get; set; }

        internal byte[] Encode()
        {
            return Ber.Tlv((byte)Type, Ber.Concat(new[]
            {
                Ber.Tlv(Ber.Integer, Ber.EncodeInteger(RequestID)),
                Ber.Tlv(Ber.Integer, Ber.EncodeInteger((int)ErrorStatus)),
                Ber.Tlv(Ber.Integer, Ber.EncodeInteger(ErrorIndex)),
                Ber.Tlv(Ber.Sequence, Ber.Concat(Variables.Select(v => v.Encode())))
            }));
        }

        internal static CommonPduBase Decode(byte tag, byte[] content)
        {
            CommonPduBase pdu;
            switch ((PduType)tag)
            {
                case PduType.Get: pdu = new GetPdu(); break;
                case PduType.GetNext: pdu = new GetNextPdu(); break;
                case PduType.Set: pdu = new SetPdu(); break;
                case PduType.Response: pdu = new ResponsePdu(); break;
                case PduType.Report: pdu = new ReportPdu(); break;
                case PduType.GetBulk:
                case PduType.InformRequest:
                case PduType.SNMPv2Trap: pdu = new OtherPdu((PduType)tag); break;
                default: throw new SnmpException(string.Format("Unsupported PDU type 0x{0:X2}", tag));
            }
            var reader = new BerReader(content);
            pdu.RequestID = checked((int)Ber.DecodeInteger(reader.Read(Ber.Integer)));
            pdu.ErrorStatus = (SnmpErrorStatus)Ber.DecodeInteger(reader.Read(Ber.Integer));
            pdu.ErrorIndex = checked((int)Ber.DecodeInteger(reader.Read(Ber.Integer)));
            var list = new BerReader(reader.Read(Ber.Sequence));
            while (!list.AtEnd)
            {
                pdu.Variables.Add(SnmpVariable.Decode(list.Read(Ber.Sequence)));
            }
            return pdu;
        }

        private class OtherPdu : CommonPduBase
        {
            public OtherPdu(PduType type) : base(type) { }
        }
    }

    public class GetPdu : CommonPduBase { public GetPdu() : base(PduType.Get) { } }

    public class GetNextPdu : CommonPduBase { public GetNextPdu() : base(PduType.GetNext) { } }

    public class SetPdu : CommonPduBase { public SetPdu() : base(PduType.Set) { } }

    public class ResponsePdu : CommonPduBase { public ResponsePdu() : base(PduType.Response) { } }

    public class ReportPdu : CommonPduBase { public ReportPdu() : base(PduType.Report) { } }

    /// <summary>A community-based message: SEQUENCE { version, community, PDU }.</summary>
    public abstract class SnmpMessage
    {
        private readonly int version;

        protected SnmpMessage(int version)
        {
            this.version = version;
        }

        public string Community { get; set; } = "public";

        public CommonPduBase PDU { get; set; }

        /// <summary>For community-based messages this is the PDU's request id.</summary>
        public int MessageID => PDU?.RequestID ?? 0;

        public byte[] Encode()
        {
            return Ber.Tlv(Ber.Sequence, Ber.Concat(new[]
            {
                Ber.Tlv(Ber.Integer, Ber.EncodeInteger(version)),
                Ber.Tlv(Ber.OctetString, System.Text.Encoding.UTF8.GetBytes(Community ?? string.Empty)),
                PDU.Encode()
            }));
        }

        public void Decode(byte[] bytes)
        {
            var reader = new BerReader(new BerReader(bytes).Read(Ber.Sequence));
            var received = Ber.DecodeInteger(reader.Read(Ber.Integer));
            if (received != version) throw new SnmpException("Message version " + received + " where " + version + " was expected");
            Community = System.Text.Encoding.UTF8.GetString(reader.Read(Ber.OctetString));
            var content = reader.Read(out byte tag);
            PDU = CommonPduBase.Decode(tag, content);
        }

        /// <summary>Reads the version field of an encoded message without decoding the rest.</summary>
        public static int PeekVersion(byte[] bytes)
        {
            return (int)Ber.DecodeInteger(new BerReader(new BerReader(bytes).Read(Ber.Sequence)).Read(Ber.Integer));
        }
    }

    public class SnmpVersion1 : SnmpMessage
    {
        public SnmpVersion1() : base(0) { }
    }

    public class SnmpVersion2C : SnmpMessage
    {
        public SnmpVersion2C() : base(1) { }
    }
}
